/*
 * Tracks whether work has finished, lets callers register disposable stop and completion
 * callbacks, and awaits its object result.
 */
using System.Threading.Tasks;
using System.Threading;

namespace velneNex.Umbrella.Presentation.Activities
{
	public interface ICompletion
	{
		bool IsFinished { get; }
		
		System.IDisposable RegisterStopCallback(ActionAsync callback);
		
		System.IDisposable RegisterCompleteCallback(ActionAsync<object> callback);
		
		Task<object> GetResult(CancellationToken ct);
	}
}
