using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Threading;
using velneNex.Umbrella.Views.Activities.Layouts;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;

namespace velneNex.Umbrella.Views.Activities.Layouting
{
	internal class LayoutInstance : IDisposable
	{
		private readonly Threading.AsyncLock _layoutGate = new Threading.AsyncLock();
		private readonly ReplayOneSubject<ViewActivitiesStack> _observeStack;
		private readonly SingleAssignmentDisposable _layoutedViewsChangedSubscription = new SingleAssignmentDisposable();
		private readonly List<LayoutStackItem> _stack = new List<LayoutStackItem>();
		private readonly Subject<Unit> _stackChanged = new Subject<Unit>();
		private bool _canRemove = true;
		private bool _canClear = true;

		private readonly Lazy<ILayout> _layout;
		private readonly LayoutInfos _infos;

		public LayoutInstance(LayoutInfos infos, IScheduler stackScheduler)
		{
			_infos = infos;
			_layout = new Lazy<ILayout>(CreateLayout);

			_observeStack = new ReplayOneSubject<ViewActivitiesStack>(stackScheduler, ViewActivitiesStack.Empty);
		}

		public string Name { get { return _infos.Name; } }
		public int? WindowId { get; private set; }

		public IObservable<ViewActivitiesStack> GetAndObserveStack()
		{
			return _observeStack;
		}

		public bool CanHandle(ViewActivityInstance activity)
		{
			if (!IsALayoutOf(activity.Activity))
			{
				return false;
			}

			lock (_stack)
			{
				var firstMainRequestedActivity = _stack
					.FirstOrDefault()
					?.Main;

				return ReferenceEquals(firstMainRequestedActivity?.Group, activity.Group);
			}
		}

		public bool IsALayoutOf(IViewActivity activity)
		{
			return _infos.Views.Any(viewRegistration => viewRegistration.Activity.Equals(activity.Name, StringComparison.OrdinalIgnoreCase));
		}

		public async Task Update(CancellationToken ct, ViewActivityInstance main, IViewActivity[] additionals, ViewActivityInstance[] toRemove, bool usePageTransitions = true)
		{
			toRemove = toRemove ?? new ViewActivityInstance[0];

			// The operation will be async, in order to never block the UI thread, 
			// we use a FIFO (yes, AsyncLock give as guaranty that execution will
			// be in the same order as the requests) subscription process
			using (await LockLayout(ct, main == null))
			{
				var layout = _layout.Value;

				var alteredRequests = new List<LayoutStackItem>();
				LayoutStackItem previousRequest;
				LayoutStackItem newRequest;

				lock (_stack)
				{
					previousRequest = _stack.LastOrDefault();

					if (main != null)
					{
						_stack.Remove(i => i.Main == main);
					}

					for (var i = _stack.Count - 1; i >= 0; i--)
					{
						var item = _stack[i];
						var updated = item.UpdateInstances(main, toRemove, layout.IsStackableLayout());

						switch (updated)
						{
							case null:
								_stack.RemoveAt(i);
								break;
							case true:
								alteredRequests.Add(item);
								break;
						}
					}

					if (main != null)
					{
						_stack.Add(new LayoutStackItem(main, additionals));
					}

					newRequest = _stack.LastOrDefault();

					// The view shown again may be layouted after the removed ones are gone: only an update which empties the stack may clear it.
					_canRemove = newRequest == null;
				}

				if (newRequest == null)
				{
					// This is the end of our stack: we must clear the layout
					if (previousRequest != null)
					{
						await layout.Clear(ct, usePageTransitions);
					}
				}
				else
				{
					if (ReferenceEquals(previousRequest, newRequest) && !alteredRequests.Contains(newRequest))
					{
						_stackChanged.OnNext();
						return;
					}

					await layout.MakeVisible(ct, newRequest.Main, newRequest.GetAdditionals(newRequest.Main));
				}
			}
		}

		public async Task HideCurrentViews(CancellationToken ct)
		{
			if (this.Log().IsInfoEnabled)
			{
				this.Log().InfoFormat("Hidding current views of layout '{0}'.", Name);
			}

			// The operation will be async, in order to never block the UI thread, 
			// we use a FIFO (yes, AsyncLock give as guaranty that execution will
			// be in the same order as the requests) subscription process
			using (await LockLayout(ct))
			{
				var layout = _layout.Value;

				ViewActivityInstance previousMainView;
				ViewActivityInstance[] previousAdditionalViews;

				lock (_stack)
				{
					var current = _stack.LastOrDefault();
					if (current == null)
					{
						this.Log().ErrorFormat("Cannot hide current views of layout '{0}' since the stack is empty!", Name);
						return;
					}

					// Find the previous view in current request
					var previous = current.FindPrevious();
					if (previous != null)
					{
						previousMainView = previous;
						previousAdditionalViews = current.GetAdditionals(previousMainView);
					}
					else
					{
						previousMainView = null;
						previousAdditionalViews = null;

						// If we reach here, there is no previous view in current request, so we try to find it in an previous request
						for (var i = _stack.Count - 2; i >= 0; i--)
						{
							var request = _stack[i];
							previousMainView = request.FindPrevious(current);
							if (previousMainView != null)
							{
								previousAdditionalViews = request.GetAdditionals(previousMainView);
								break;
							}
						}
					}

					// The view shown again may be layouted after the current ones are gone: only a hide which empties the layout may clear its stack.
					_canClear = previousMainView == null;
				}

				if (previousMainView == null)
				{
					this.Log().InfoFormat("The layout '{0}' is now empty, request to clear it.", Name);
					await _layout.Value.Clear(ct, usePageTransitions: true);
					return;
				}

				if (this.Log().IsInfoEnabled)
				{
					this.Log().InfoFormat("In order to hide current views from layout '{0}' request to make visible '{1}' ({2}) with additionals: {3}.", Name, previousMainView.Activity.Name,
						previousMainView.Id, previousAdditionalViews
							.Select(a => "'{0}' ({1})".InvariantCultureFormat(a.Activity.Name, a.Id))
							.JoinBy(";"));
				}

				await _layout.Value.MakeVisible(ct, previousMainView, previousAdditionalViews);
			}
		}

		private ILayout CreateLayout()
		{
			var layout = _infos.Factory();

			var viewsUpdated = layout
				.GetAndObserveLayouted()
				.SkipWhile(layouted => layouted.None());

			var stackUpdated = _stackChanged
				// When subscribing we emit an event as if the layout has requested a changed in order to get the current stack.
				.StartWithUnit(Scheduler.Immediate);

			// The 'touch' hack is used to push to the layout if the databinding stack changed or not
			_layoutedViewsChangedSubscription.Disposable = viewsUpdated
				.CombineLatest(stackUpdated, (views, _) => views)
				.Do(UpdateStack)
				.Subscribe(_ => { }, e => this.Log().Error("Views changed subscription failed", e));

			return layout;
		}

		private async Task<IDisposable> LockLayout(CancellationToken ct, bool allowRemove = true)
		{
			IDisposable @lock = null;
			try
			{
				@lock = await _layoutGate.LockAsync(ct);
				_canRemove = allowRemove;

				return new CompositeDisposable(
					Disposable.Create(() => _canRemove = _canClear = true),
					@lock
				);
			}
			catch (Exception)
			{
				@lock?.Dispose();
				throw;
			}
		}

		private void UpdateStack(Layouted[] items)
		{
			lock (_stack)
			{
				if (items.None())
				{
					if (_canRemove && _canClear)
					{
						this.Log().InfoFormat("No more views in layout '{0}', hide it.", Name);
						_stack.Clear();
						_observeStack.OnNext(ViewActivitiesStack.Empty);
					}
					return;
				}

				var primaryLayoutItem = items
					.FirstOrDefault(item => item.State.HasFlag(LayoutedState.Primary));

				if (primaryLayoutItem == null)
				{
					this.Log().ErrorFormat("No primary view declared by the layout '{0}'", Name);
					return;
				}

				var primaryItem = _stack
					.Select((item, index) => new { item, index, instance = item.Find(primaryLayoutItem.Id) })
					.LastOrDefault(x => x.instance != null);

				if (primaryItem == null)
				{
					this.Log().WarnFormat("The primary view '{0}' ({1}) declared by the layout '{2}' is not part of history stack (Being removed?)", primaryLayoutItem.View.GetType().Name, primaryLayoutItem.Id, Name);
					return;
				}

				var primaryView = primaryItem.instance;
				var visibleViews = items.Where(item => item.State.HasFlag(LayoutedState.Visible)).Select(item => item.Layoutable).OfType<ViewActivityInstance>().ToArray();
				var activeViews = items.Where(item => item.State.HasFlag(LayoutedState.Visible) && !item.State.HasFlag(LayoutedState.Locked)).Select(item => item.Layoutable).OfType<ViewActivityInstance>().ToArray();

				// keep track of original hosting window
				WindowId = WindowId ?? primaryView?.View.WindowId;

				// NOTE: The bellow code remove all item in the stack *above* the current item, means "past much recent views"
				if (_canRemove)
				{
					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("Removing views which where unstacked from layout '{0}':\r\n{1}", Name, _stack.Skip(primaryItem.index + 1).Select((item, i) => i + " - " + item.Main.Activity.Name).JoinBy(Environment.NewLine));
					}

					_stack.RemoveAllAt(primaryItem.index + 1);
				}

				primaryItem.item.Update(primaryView, visibleViews);

				var all = _stack
					.SelectMany(stackItem => stackItem.ActiveOrActivable)
					.Distinct()
					.ToArray();

				if (this.Log().IsInfoEnabled)
				{
					this.Log().InfoFormat("Stack of Layout '{0}' changed\r\n** Actives **\r\n{1}\r\n** Visibles **\r\n{2}\r\n** Complete stack **\r\n{3}",
							Name,
							activeViews.Select(a => "'{0}' ({1})".InvariantCultureFormat(a.Activity.Name, a.Id)).JoinBy(";"),
							visibleViews.Select(a => "'{0}' ({1})".InvariantCultureFormat(a.Activity.Name, a.Id)).JoinBy(";"),
							_stack
								.Skip(primaryItem.index + 1)
								.Select((item, i) => i + " - " + item.Main.Activity.Name)
								.JoinBy(Environment.NewLine)
						);
				}

				_observeStack.OnNext(new ViewActivitiesStack(all, visibleViews, activeViews));
			}
		}

		public void Dispose()
		{
			_layoutedViewsChangedSubscription.Dispose();
			_observeStack.Dispose();
			_stackChanged.Dispose();
		}
	}
}
