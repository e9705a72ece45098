using System;

namespace velneNex.Umbrella.Presentation
{
	public enum GateStatus : byte
	{
		/// <summary>
		/// The gate is closed, global initialization is not complete.
		/// </summary>
		Closed = 0x00,

		/// <summary>
		/// The gate is opened, global gate is complete and the application can starts its initialization.
		/// </summary>
		Opened = 0x01,

		/// <summary>
		/// Destroyed. Closed of a 'permanent' closed (like when the user throw the app in the trash)
		/// </summary>
		Destroyed = byte.MaxValue
	}

	public interface IInitializationGate
	{
		GateStatus Status { get; }

		event EventHandler GateStatusChanged;
	}
}
