/*
 * Two locking modes for invocations: Serial or Share.
 */
namespace velneNex.Umbrella.Extensions
{
	public enum InvocationLockingMode
	{
		Serial,
		Share
	}
}
