using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Runs when the view of a view model is loaded; isFirstLoad is true the first time.
	/// </summary>
	public delegate Task LoadedAsyncActionHandler(CancellationToken ct, bool isFirstLoad);
}
