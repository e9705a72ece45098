/*
 * Hands out the default scheduler given at construction through the explicit
 * ISchedulersProvider.Default member.
 */
using System.Reactive.Concurrency;
using velneNex.Umbrella.Patterns.Sources;

namespace velneNex.Umbrella.Concurrency
{
	public class DefaultSchedulersProvider : ISchedulersProvider
	{
		private readonly IScheduler _defaultScheduler;
		private readonly ISource<IScheduler> _currentScheduler = new ThreadLocalSource<IScheduler>();

		public DefaultSchedulersProvider(IScheduler defaultScheduler)
		{
			this._defaultScheduler = defaultScheduler;
		}

		IScheduler ISchedulersProvider.Default
		{
			get { return _defaultScheduler; }
		}
	}
}
