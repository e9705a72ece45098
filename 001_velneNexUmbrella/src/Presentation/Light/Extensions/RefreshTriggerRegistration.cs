/*
 * Carries a refresh-trigger factory with an optional cache policy and TTL; when either is null,
 * AsyncValueViewModel falls back to its own refresh defaults.
 */
using System;
using System.Reactive;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public class RefreshTriggerRegistration
	{
		public Func<IAsyncValueViewModel, IObservable<Unit>> Factory { get; private set; }

		public CachePolicy? Policy { get; private set; }

		public TimeSpan? Ttl { get; private set; }
		
		internal RefreshTriggerRegistration(Func<IAsyncValueViewModel, IObservable<Unit>> source, CachePolicy? policy, TimeSpan? ttl)
		{
			Factory = source;
			Policy = policy;
			Ttl = ttl;
		}
	}
}
