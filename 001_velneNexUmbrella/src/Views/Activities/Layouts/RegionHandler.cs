/*
 * Keeps the set of view handlers shown in one region and decides which one is brought into view.
 * Update compares the requested layoutables with a snapshot of the current handlers. It creates
 * and removes handlers and brings the main view forward. It then publishes the new set and
 * destroys the removed handlers. A standing subscription also activates a view on its own when
 * none is realized, but only while no Update holds the update lock. Handlers can drop themselves
 * through Remove, so the published set is only changed under _viewsGate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Views.Services.ViewPresenters;
using velneNex.Umbrella.Views.Activities.Layouting;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Views.Activities.Layouts
{
	internal class RegionHandler : IDisposable
	{
		private readonly object _viewsGate = new object();
		/// <summary>
		/// Replays the latest handler array to new subscribers, starting with an empty one. The
		/// auto-activation pipeline combines it with the region state.
		/// </summary>
		private readonly ReplayOneSubject<LayoutableHandler[]> _viewsObservable = new ReplayOneSubject<LayoutableHandler[]>(Scheduler.Immediate, new LayoutableHandler[0]);
		private readonly ObservableCombiner<Layouted> _layouted = ObservableCombiner<Layouted>.CreateWithReplay(Scheduler.Immediate);
		private readonly ObservableCombiner<ViewState> _viewState = ObservableCombiner<ViewState>.CreateWithReplay(Scheduler.Immediate);

		private readonly IDisposable _autoBringToViewSubscription;

		/// <summary>
		/// Count of open LockUpdate scopes; while it is above zero the auto-activation pipeline
		/// ignores changes. It is changed with Interlocked so nested or concurrent scopes stack.
		/// </summary>
		private int _updateLockCount;

		private LayoutableHandler[] _views = new LayoutableHandler[0];
		private LayoutableHandler[] Views
		{
			get { return _views; }
			// Every assignment, even of an unchanged array, is pushed to _viewsObservable; null is
			// stored as an empty array.
			set
			{
				_views = value ?? new LayoutableHandler[0];
				_viewsObservable.OnNext(_views);
			}
		}
		
		/// <summary>
		/// Id of the layoutable last passed to BringIntoView; read by IsTop.
		/// </summary>
		private Guid _topLayouted;

		public RegionHandler(string layoutPresenter, string layout, IRegion region)
		{
			Infos = new LayoutingInfos(layoutPresenter, layout, region.Name);
			Region = region;
			_autoBringToViewSubscription = AutoBringToViewWhenEmpty();
		}

		public LayoutingInfos Infos { get; }
		public IRegion Region { get; }

		public string Name => Region.Name;

		public IObservable<ICollection<Layouted>> GetAndObserveLayouted()
		{
			return _layouted;
		}

		/// <summary>
		/// The returned disposable undoes the increment, so each call must be disposed once before
		/// auto-activation can resume.
		/// </summary>
		public IDisposable LockUpdate()
		{
			Interlocked.Increment(ref _updateLockCount);

			return Disposable.Create(() => Interlocked.Decrement(ref _updateLockCount));
		}

		public async Task Update(CancellationToken ct, ILayoutable main, IEnumerable<ILayoutable> additional, bool usePageTransitions = true)
		{
			IDictionary<ILayoutable, LayoutableHandler> views = null;
			LayoutableHandler[] removedHandlers = new LayoutableHandler[0];
			LayoutableHandler[] snapshot = new LayoutableHandler[0];

			try
			{
				using (LockUpdate())
				{
					// Only the snapshot is taken under the lock, so the awaits below do not block
					// Remove.
					lock (_viewsGate)
					{
						snapshot = Views;
						views = snapshot.ToDictionary(h => h.Layoutable);
					}

					var requested = (additional.Safe().Concat(main)).Trim().ToArray();
					var added = requested.Except(views.Keys).ToArray();
					var removed = views.Keys.Except(requested).ToArray();

					foreach (var l in added)
					{
						views.Add(l, new LayoutableHandler(this, l));
					}

					// Removed handlers are taken out of the working dictionary so they are not
					// published, and they are destroyed in the finally block.
					removedHandlers = removed.Select(views.GetValueOrDefaultAndRemove).Trim().ToArray();

					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("Region '{0}', add layouts: '{1}', and remove layouts: '{2}'.",
							Name,
							added.Select(l => l.ViewId.Value).JoinBy("; "),
							removed.Select(l => l.ViewId.Value).JoinBy("; "));
					}

					// Without a main view, a view is activated only if the region is not hidden
					// and no handler is realized; see FindActivableView.
					if (main != null)
					{
						await BringIntoView(ct, views[main]);
					}
					else
					{
						var cState = await Region.GetAndObserveState().FirstAsync();

						var viewToActivate = FindActivableView(cState, views.Values);
						if (viewToActivate != null)
						{
							await BringIntoView(ct, viewToActivate);
						}
					}
				}
			}
			finally
			{
				// This runs after the LockUpdate scope has been disposed, so the set published
				// below can trigger auto-activation.
				if (views != null)
				{
					lock (_viewsGate)
					{
						var current = Views;
						// Keeps new handlers and those still in the current set, so a handler that
						// removed itself during the awaits is not restored. For example, with
						// snapshot {A,B}, A removing itself, and dictionary {A,B,C}, the result is
						// {B,C}.
						Views = views.Values.Where(h => !snapshot.Contains(h) || current.Contains(h)).ToArray();
					}
				}

				try
				{
					// CancellationToken.None lets destruction finish even when ct was cancelled.
					await Task.WhenAll(removedHandlers.Select(view => view.Destroy(CancellationToken.None, usePageTransitions)));
				}
				finally
				{
					// Handlers are disposed even if a Destroy call throws.
					removedHandlers.DisposeAllOrLog("Failed to dispose a handler of region " + Name);
				}
			}
		}

		private IDisposable AutoBringToViewWhenEmpty()
		{
			// Recomputes the view to activate on each change of the handler set or region state
			// and brings it into view, skipped while an Update holds the lock. An error ends the
			// subscription and is logged.
			return _viewsObservable
				.CombineLatest(Region.GetAndObserveState(), (views, state) => FindActivableView(state, views))
				.Trim()
				.Where(_ => _updateLockCount <= 0)
				.SelectManyDisposePrevious((viewToActivate, ct) => BringIntoView(ct, viewToActivate))
				.Subscribe(
					_ => { },
					e => this.Log().Error("Auto make visible subscription failed", e));
		}

		private async Task BringIntoView(CancellationToken ct, LayoutableHandler handler)
		{
			if (this.Log().IsInfoEnabled)
			{
				this.Log().InfoFormat("Region '{0}', bring into view layout '{1}'.", Name, handler.Layoutable.ViewId);
			}

			// Recorded before awaiting, so IsTop already reports this handler while its transition
			// runs.
			_topLayouted = handler.Layoutable.Id;
			await handler.BringIntoView(ct);
		}

		internal IObservable<ICollection<ViewState>> GetAndObserveViewState()
		{
			return _viewState;
		}

		internal IDisposable RegisterLayoutedObservable(IObservable<Layouted> layouted)
		{
			return _layouted.Add(layouted);
		}

		internal bool IsTop(LayoutableHandler handler)
		{
			// With zero or one handler, any handler counts as top.
			return Views.Length <= 1 || _topLayouted == handler.Layoutable.Id;
		}

		internal void Remove(LayoutableHandler handler)
		{
			lock (_viewsGate)
			{
				if (this.Log().IsInfoEnabled)
				{
					this.Log().InfoFormat("Region '{0}', layout '{1}' self remove itself (view was destroyed).",
						Name, handler.Layoutable.ViewId.Value);
				}

				var views = Views;
				// Republishes only when the handler was in the set, which avoids a redundant
				// emission to the auto-activation pipeline.
				var remaining = views.Except(handler).ToArray();
				if (views.Length != remaining.Length)
				{
					Views = remaining;
				}

				// The handler is disposed whether or not it was found.
				handler.Dispose();
			}
		}

		static LayoutableHandler FindActivableView(RegionState state, ICollection<LayoutableHandler> views)
		{
			// Returns the handler with the greatest ViewId only when the region is not hidden and
			// no handler is realized; an empty collection gives null.
			if (state != RegionState.Hidden && views.None(v => v.IsRealized))
			{
				return views
					.OrderByDescending(l => l.Layoutable.ViewId)
					.FirstOrDefault();
			}

			return null;
		}

		public void Dispose()
		{
			// Stops auto-activation before disposing the subject and the handlers it could act on.
			_autoBringToViewSubscription.Dispose();
			_viewsObservable.Dispose();

			_views.DisposeAllOrLog("Failed to dispose a LayoutableHandler");
		}
	}
}
