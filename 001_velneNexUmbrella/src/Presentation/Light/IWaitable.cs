using System;
using System.Reactive;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// A data context which is not ready to be shown at once: WaitUntilReady yields when it is.
	/// </summary>
	public interface IWaitable
	{
		IObservable<Unit> WaitUntilReady { get; }
	}
}
