using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// A data context which is not ready to be shown at once: the task of WaitUntilReady completes when it is.
	/// </summary>
	public interface IWaitable2
	{
		Task WaitUntilReady(CancellationToken ct);
	}
}
