/*
 * Event arguments for a fetch, carrying the asynchronous value view model and cache policy; both
 * are stored through private write-only setters, so they can only be supplied at construction.
 */
using System;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public class FetchingEventArgs : EventArgs
	{
		private IAsyncValueViewModel _asyncValueViewModel;
		private CachePolicy _cachePolicy;

		public FetchingEventArgs(IAsyncValueViewModel avvm, CachePolicy cachePolicy)
			: base()
		{
			AsyncValueViewModel = avvm;
			CachePolicy = cachePolicy;
		}

		private IAsyncValueViewModel AsyncValueViewModel
		{
			set { _asyncValueViewModel = value; }
		}

		private CachePolicy CachePolicy
		{
			set { _cachePolicy = value; }
		}
	}
}
