/*
 * Coordinates the layout instances that show view activities and merges their stacks into one
 * shared observable stack. Update finds or creates the layout for a new instance, groups removals
 * by the layout that handles them, and runs the removal-only layouts before the main one. Creating
 * a layout pushes a snapshot of the list into a subject; the stack observable switches to that
 * snapshot and combines the latest stack of every layout. HideCurrentViews reads the merged stack
 * to find a window's top view and asks that view's layout to hide it. The layout list is guarded
 * by a lock on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	internal class LayoutsManager : IDisposable
	{
		/// <summary>
		/// Guarded by a lock on itself; in this class it only grows, through Update, and Dispose
		/// disposes every entry.
		/// </summary>
		private readonly List<LayoutInstance> _instances = new List<LayoutInstance>();
		/// <summary>
		/// Receives a snapshot of _instances whenever Update adds a layout, which makes the merged
		/// stack resubscribe to the new set of layouts.
		/// </summary>
		private readonly Subject<LayoutInstance[]> _instancesChanged = new Subject<LayoutInstance[]>();
		/// <summary>
		/// Built once in the constructor, so every caller of GetAndObserveStack shares the same
		/// merged sequence.
		/// </summary>
		private readonly IObservable<ViewActivitiesStack> _observeStack;
		private readonly ViewActivitiesController _parentController;
		private readonly System.Reactive.Concurrency.IScheduler _stackScheduler;
		/// <summary>
		/// Latched by MergeStacks and then kept; HideCurrentViews prefers it over the stack's own
		/// default window.
		/// </summary>
		private int? _mainWindowId;

		public LayoutsManager(ViewActivitiesController parentController, System.Reactive.Concurrency.IScheduler stackScheduler)
		{
			_parentController = parentController;
			_stackScheduler = stackScheduler;

			_observeStack = CreateStackObservable();
		}

		public IObservable<ViewActivitiesStack> GetAndObserveStack()
		{
			return _observeStack;
		}

		/// <summary>
		/// Applies one navigation step: shows instance, when not null, with its additional
		/// activities in its layout, and removes toRemove from whichever layouts handle them;
		/// completes once every affected layout has finished updating.
		/// </summary>
		public async Task Update(
			System.Threading.CancellationToken ct,
			ViewActivityInstance instance,
			IViewActivity[] additionals,
			ViewActivityInstance[] toRemove)
		{
			LayoutInstance mainLayout = null;
			// Transitions stay on unless a removal belongs to a different activity group than the
			// shown instance.
			var usePageTransisitions = true;
			IDictionary<LayoutInstance, ViewActivityInstance[]> alteredLayouts;

			// Lookup, creation and grouping of removals happen under the lock; the awaited layout
			// updates run only after the lock is released.
			lock (_instances)
			{
				var initialInstancesCount = _instances.Count;

				if (instance != null)
				{
					// Picks the first layout whose CanHandle accepts the instance, or builds one
					// from the registry layout for the activity name; the count comparison below
					// detects a layout created here.
					mainLayout = _instances.FindOrCreate(
						l => l.CanHandle(instance),
						() => new LayoutInstance(_parentController.LayoutRegistry.GetLayout(instance.Activity.Name), _stackScheduler)
					);

					if (toRemove.Safe().Any(t => t.Group != instance.Group))
					{
						// We gonna remove views from another activity group : disable page transition animations
						usePageTransisitions = false;
					}
				}

				// Each instance to remove goes to the first layout that can handle it, and
				// instances that no layout handles are dropped; for example, A and B handled by L1
				// and C by L2 give {L1: [A, B], L2: [C]}.
				alteredLayouts = toRemove
					.Safe()
					.Select(activity => new
					{
						activity,
						layout = _instances.FirstOrDefault(l => l.CanHandle(activity))
					})
					.Where(x => x.layout != null)
					.GroupBy(x => x.layout)
					.ToDictionary(
						group => group.Key,
						group => @group.Select(x => x.activity).ToArray()
					);

				// Only a newly created layout changes the count, so the stack resubscribes just
				// when the set of layouts grows; the snapshot is published inside the lock so it
				// matches the list.
				if (initialInstancesCount != _instances.Count)
				{
					_instancesChanged.OnNext(_instances.ToArray());
				}
			}

			// Without a main layout, every altered layout only loses instances, and all of them
			// update concurrently.
			if (mainLayout == null)
			{
				await Task.WhenAll(
					from kvp in alteredLayouts
					select kvp.Key.Update(ct, main: null, additionals: null, toRemove: kvp.Value, usePageTransitions: usePageTransisitions)
				);
			}
			else
			{
				// Takes the main layout's own removals out of the dictionary, so that layout is
				// updated once, below, with both its new instance and its removals; the default
				// value when it has none.
				var mainToRemove = alteredLayouts.GetValueOrDefaultAndRemove(mainLayout);

				// The layouts which only lose instances may show their previous views again: they must be done before the main one shows its view on top
				await Task.WhenAll(alteredLayouts.Select(kvp => kvp.Key.Update(ct, null, null, kvp.Value, usePageTransisitions)));

				// Additional activities are filtered to those this layout lays out; the others are
				// ignored here.
				await mainLayout.Update(
					ct,
					instance,
					additionals: additionals.Safe().Where(a => mainLayout.IsALayoutOf(a)).ToArray(),
					toRemove: mainToRemove,
					usePageTransitions: usePageTransisitions
				);
			}
		}

		/// <summary>
		/// Hides the top active view of a window: the given id, else the latched main window, else
		/// the stack's default window, else window 0.
		/// </summary>
		public async Task HideCurrentViews(System.Threading.CancellationToken ct, int? windowId)
		{
			// Takes the first value of the shared merged stack and honors ct while waiting.
			var currentStack = await _observeStack.FirstAsync(ct);

			var windowToHide = windowId ?? _mainWindowId ?? currentStack.DefaultWindow ?? 0;
			// The last active entry for the chosen window is treated as the top view.
			var topView = currentStack
				.GetActives(windowToHide)
				.LastOrDefault();

			if (topView == null)
			{
				this.Log().WarnFormat("Nothing to hide: their is no views currenlty visible for window '{0}'.", windowToHide);
				return;
			}

			LayoutInstance layout;
			// Reads the list under the same lock that Update uses.
			lock (_instances)
			{
				layout = _instances.FirstOrDefault(l => l.CanHandle((ViewActivityInstance)topView));
			}

			// A visible view that no layout handles means the merged stack and the layout list
			// disagree.
			if (layout == null)
			{
				throw new InvalidOperationException("The internal state is incoherant with the stack.");
			}

			await layout.HideCurrentViews(ct);
		}

		/// <summary>
		/// Each list snapshot, starting with one taken on the stack scheduler at subscription,
		/// replaces the previous subscription with a CombineLatest over every layout's stack. An
		/// empty list yields the empty stack at once, since CombineLatest over no sources would
		/// emit nothing. Consecutive equal stacks are dropped, and the result is shared with replay
		/// of the last value.
		/// </summary>
		private IObservable<ViewActivitiesStack> CreateStackObservable()
		{
			return _instancesChanged
				.StartWith(() => _instances.ToArray(), _stackScheduler)
				.SelectManyDisposePrevious(layouts =>
				{
					if (!layouts.Any())
					{
						return Observable.Return(ViewActivitiesStack.Empty, _stackScheduler);
					}

					return Observable.CombineLatest(
						from layout in layouts
						select layout.GetAndObserveStack(),
						MergeStacks
					);
				})
				.DistinctUntilChanged(EqualityComparer<ViewActivitiesStack>.Default)
				.ReplayOneRefCount(_stackScheduler);
		}

		/// <summary>
		/// Concatenates the global stack, visible and active lists of every layout in layout order;
		/// for example, layout stacks [a, b] and [c] give the global stack [a, b, c].
		/// </summary>
		private ViewActivitiesStack MergeStacks(IList<ViewActivitiesStack> stacks)
		{
			// Latches the main window from the first layout's default window; while that is null
			// it is retried on each merge, and once set it never changes.
			if (!_mainWindowId.HasValue)
			{
				_mainWindowId = stacks.FirstOrDefault()?.DefaultWindow;
			}

			if (stacks.Count == 0)
			{
				return ViewActivitiesStack.Empty;
			}

			var globalStack = stacks.SelectMany(s => s.GlobalStack).ToArray();
			var globalVisibles = stacks.SelectMany(s => s.GlobalVisibles).ToArray();
			var globalActives = stacks.SelectMany(s => s.GlobalActives).ToArray();

			return new ViewActivitiesStack(globalStack, globalVisibles, globalActives, _mainWindowId);
		}

		/// <summary>
		/// Disposes every layout, then the subject that feeds the stack observable.
		/// </summary>
		public void Dispose()
		{
			_instances.ForEach(instance => instance.Dispose());
			_instancesChanged.Dispose();
		}
	}
}
