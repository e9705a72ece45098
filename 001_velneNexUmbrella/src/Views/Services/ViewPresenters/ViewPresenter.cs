/*
 * Builds unique default presenter names from a process-wide counter that is incremented
 * atomically, so the first call yields AnonymousPresenter_001.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Threading.Tasks;
	using System.Threading;

	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Observables;
	using velneNex.Umbrella.Threading;

	public static class ViewPresenter
	{
		private static int _instanceCount;

		public static string GetAnonymousName()
			=> "AnonymousPresenter_{0:000}".InvariantCultureFormat(Interlocked.Increment(ref _instanceCount));
	}
}
