using System;
using System.Device.Location;
using System.Globalization;

namespace velneNex.Umbrella.Services.Location
{
    /// <summary>
    /// The tuple of a location and a status
    /// </summary>
    /// <remarks>
    /// We cannot create the tuple in the method signature because System.Tuple
    /// has its own hash code implementation and is non-null-content-aware.
    /// We cannot use the velneNex.Umbrella tuple because it is sized at 16 bytes and
    /// is not suited for data transfer across process boundaries (default
    /// max byte transfer size is 8K per object, which allows for no more than 512
    /// tuples in a collection).
    /// </remarks>
    public class LocationAndStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocationAndStatus"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="status">The status.</param>
        public LocationAndStatus(GeoPosition<GeoCoordinate> location, GeoPositionStatus status)
        {
            Status = status;
            Location = location;
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        public GeoPosition<GeoCoordinate> Location { get; private set; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public GeoPositionStatus Status { get; private set; }

        /// <summary>
        /// Outputs the location and status values.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (Location == null)
            {
                return Status + ": -NO LOCATION-";
            }
            return String.Format(CultureInfo.InvariantCulture, "{0}: {1}({2})", Status, Location.Location, Location.Timestamp);
        }
    }
}
