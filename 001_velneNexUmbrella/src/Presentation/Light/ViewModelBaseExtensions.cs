/*
 * Creates and wires child view models for an owner. A child shares the owner's service locator,
 * receives the owner's view and activity, and is tied to the owner's lifetime in both directions.
 */
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.IO;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class ViewModelBaseExtensions
	{
		/// <summary>
		/// Each call builds a new extension point, which resolves the resources service again.
		/// </summary>
		public static ResourcesExtensionPoint Resources(this ViewModelBase viewModel)
		{
			return new ResourcesExtensionPoint(viewModel);
		}

		public static T CreateItemViewModel<T>(this ViewModelBase owner, Func<T> builder)
			where T : ViewModelBase
		{
			var item = builder();
			item.ServiceLocator = owner.ServiceLocator;

			// Checked after the builder has run, so the item already exists when this throws.
			if (DesignTimeHelper.HasDispatcherAccess)
			{
				throw new InvalidOperationException("Cannot create an ItemViewModel on the UI Thread.");
			}

			// The item takes the owner's view whenever it arrives; the subscription belongs to the
			// item.
			owner.View
				.ToObservableWithCurrentSynchronizationContext()
				.Subscribe(view => item.SetView(view), e => item.Log().Error(e))
				.DisposeWith(item.Subscriptions);

			item
				.DisposeWith(owner.Subscriptions);

			// Disposing the item removes it from the owner; dispose is false so the item is not
			// disposed a second time.
			Disposable.Create(() => owner.DestroyItemViewModel(item, false))
				.DisposeWith(item.Subscriptions);

			var activity = owner.GetActivity();
			if (activity != null)
			{
				item.SetInstance(activity);
			}

			return item;

		}

		/// <summary>
		/// Returns whether the item was still among the owner's subscriptions.
		/// </summary>
		public static bool DestroyItemViewModel<T>(this ViewModelBase owner, T item, bool dispose = true)
			where T : ViewModelBase
		{
			if (dispose)
			{
				item.Dispose();
			}

			return owner.Subscriptions.Remove(item);
		}

		public static async Task<IScheduler> GetDispatcher(this ViewModelBase owner, System.Threading.CancellationToken ct)
		{
			var view = await owner.View;
			return view.Dispatcher;
		}
	}
}
