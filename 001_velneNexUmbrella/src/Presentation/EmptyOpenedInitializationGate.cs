/*
 * A single shared gate whose status is always Opened; its event holds an empty handler and is
 * never raised.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;

	public class EmptyOpenedInitializationGate : IInitializationGate
	{
		public static readonly EmptyOpenedInitializationGate Instance = new EmptyOpenedInitializationGate();

		private EmptyOpenedInitializationGate() { }

		public GateStatus Status => GateStatus.Opened;
		public event EventHandler GateStatusChanged = (sender, e) => { };
	}
}
