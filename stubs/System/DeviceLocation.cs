/*
 * Stand-in for the System.Device.Location position types that .NET 10 lacks, not the platform: a
 * position is a located value with the time it was taken.
 */
using global::System.Globalization;

namespace System.Device.Location
{
	public class GeoCoordinate
	{
		public GeoCoordinate(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; private set; }

		public double Longitude { get; private set; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
		}
	}

	public class GeoPosition<T>
	{
		public GeoPosition(global::System.DateTimeOffset timestamp, T position)
		{
			Timestamp = timestamp;
			Location = position;
		}

		public T Location { get; private set; }

		public global::System.DateTimeOffset Timestamp { get; private set; }
	}
}
