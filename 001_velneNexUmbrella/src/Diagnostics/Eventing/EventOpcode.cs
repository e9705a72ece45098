/*
 * Byte-backed opcodes classifying events, such as start, stop, suspend, send and receive.
 */
using System.Reactive.Linq;

namespace velneNex.Umbrella.Diagnostics.Eventing
{
	public enum EventOpcode : byte
	{
		Info = 0,
		Start = 1,
		Stop = 2,
		DataCollectionStart = 3,
		DataCollectionStop = 4,
		Extension = 5,
		Reply = 6,
		Resume = 7,
		Suspend = 8,
		Send = 9,
		Receive = 240
	};
}
