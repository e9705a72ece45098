/*
 * Status values for a geo-position source, ranging from disabled to not available.
 */
namespace System.Device.Location
{
	public enum GeoPositionStatus
	{
		Disabled,
		Ready,
		Initializing,
		NoData,
		NotInitialized,
		NotAvailable,
	}
}
