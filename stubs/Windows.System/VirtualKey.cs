/*
 * Stand-in for Windows.System.VirtualKey, not the platform: the keys the code reads.
 */
namespace Windows.System
{
	public enum VirtualKey
	{
		None = 0,
		Enter = 13
	}
}
