using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Observables;
using System.Reactive.Subjects;
using Uno;
using Uno.UI;
using Windows.UI.Xaml.Controls;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Services.Obfuscation;
using Android.Views;

namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	public class ViewPresenter<T> : IViewPresenter
		where T : View
	{
		public static ViewPresenter<TLayout> Create<TLayout>(IViewPresenter host, Func<TLayout, Windows.UI.Xaml.Controls.Panel> targetSelector, string name = null, int priority = 0)
			where TLayout : View, new()
			=> new ViewPresenter<TLayout>(host, new ViewId(name ?? ViewPresenter.GetAnonymousName(), priority), async (_, __) => new TLayout(), targetSelector, Concurrency.Schedulers.Default);

		private readonly Threading.AsyncLock _gate = new Threading.AsyncLock();
		private readonly IList<IReference> _stack = new List<IReference>();

		private readonly ReplayOneSubject<IViewReference<T>> _rootReferenceObservable;
		private readonly ReplayOneSubject<View[]> _children = new ReplayOneSubject<View[]>(Scheduler.Immediate, initialValue: new View[0]);

		private readonly List<Func<T, IDisposable>> _subscriptionFactories = new List<Func<T, IDisposable>>();
		private readonly SerialDisposable _currentSubscriptions = new SerialDisposable();

		private readonly IViewPresenter _parent;
		private readonly IViewId _parentId;
		private readonly FuncAsync<T> _viewFactory;
		private readonly Func<T, Panel> _targetPanelSelector;
		private readonly IScheduler _stateBackgroundScheduler;
		private readonly IObservable<Tuple<ViewState, View[]>> _getAndObserveChildren;

		private IScheduler _currentDispatcher;
		private IViewReference<T> _currentRootReference;
		
		private T _currentRoot;
		private Panel _currentContainer;

		public ViewPresenter(IViewPresenter parent, IViewId parentId, FuncAsync<ViewPresenter<T>, T> viewFactory, Func<T, Panel> targetPanelSelector, IScheduler stateBackgroundScheduler)
		{
			_parent = parent;
			_parentId = parentId;
			_viewFactory = viewFactory.Curry(this);
			_targetPanelSelector = targetPanelSelector;
			_stateBackgroundScheduler = stateBackgroundScheduler;
			_rootReferenceObservable = new ReplayOneSubject<IViewReference<T>>(Scheduler.Immediate);
			_getAndObserveChildren = CreateChildrenObservable();
		}

		/// <inheritdoc />
		public string Name => _parentId.Value;

		/// <summary>
		/// Gets or sets the animation which should be applied when entering this view/pane.
		/// </summary>
		/// <remarks>As it's a property on presenter, this action is the same for any frame.</remarks>
		public EntranceAnimationFactory<T> Entrance { get; set; }

		/// <summary>
		/// Gets or sets the animation which should be applied when hiding or showing this view/pane.
		/// </summary>
		/// <remarks>As it's a property on presenter, this action is the same for any frame.</remarks>
		public TransitionAnimationFactory<T> Transition { get; set; }

		/// <summary>
		/// Gets or sets the animation which should be applied when leaving this view/pane.
		/// </summary>
		/// <remarks>As it's a property on presenter, this action is the same for any frame.</remarks>
		public ExitAnimationFactory<T> Exit { get; set; }

		/// <inheritdoc />
		public Func<View, IViewObfuscator> Obfuscation { get; set; }

		/// <inheritdoc />
		public void AddBehavior(Func<T, IDisposable> behaviorFactory)
			=> _subscriptionFactories.Add(behaviorFactory);

		/// <inheritdoc />
		public async Task<IViewReference<TView>> Create<TView>(CancellationToken ct, IViewId id, FuncAsync<TView> viewProvider) where TView : View
			=> new ViewReference<TView>(this, id, viewProvider);

		/// <summary>
		/// Add (if not present) and bring into view the given reference.
		/// </summary>
		/// <typeparam name="TView"></typeparam>
		/// <param name="ct"></param>
		/// <param name="reference"></param>
		/// <param name="innerBringing"></param>
		/// <returns></returns>
		private async Task BringIntoView<TView>(CancellationToken ct, ViewReference<TView> reference, FuncAsync<TView, ActionAsync> innerBringing) where TView : View
		{
			using (await _gate.LockAsync(ct))
			{
				var rootReference = _currentRootReference;
				if (rootReference == null)
				{
					rootReference = await _parent.Create(ct, _parentId, _viewFactory);
					try
					{
						_rootReferenceObservable.OnNext(rootReference);

						await Create(ct, rootReference, reference, innerBringing);
						if (_currentDispatcher == null || _currentRoot == null || _currentContainer == null || _currentSubscriptions.Disposable == null)
						{
							throw new InvalidOperationException("View was not intialize properly");
						}
						_currentRootReference = rootReference;
					}
					catch (Exception)
					{
						_rootReferenceObservable.OnNext(null);
						throw;
					}
				}
				else
				{
					await Stack(ct, rootReference, reference, innerBringing);
				}
			}
		}

		/// <summary>
		/// Remove the given reference from the presenter. 
		/// </summary>
		/// <typeparam name="TView"></typeparam>
		/// <param name="ct"></param>
		/// <param name="reference"></param>
		/// <param name="innerRemoving"></param>
		/// <param name="usePageTransitions"></param>
		/// <returns></returns>
		private async Task Destroy<TView>(CancellationToken ct, ViewReference<TView> reference, FuncAsync<TView, ActionAsync> innerRemoving, bool usePageTransitions = true) where TView : View
		{
			using (await _gate.LockAsync(ct))
			{
				if (_currentRootReference == null || _currentDispatcher == null || _currentRoot == null || _currentContainer == null || _currentSubscriptions.Disposable == null )
				{
					this.Log().Info($"Invalid state: the view was probably closed");
					return;			// Probably already closed
				}

				if (!_stack.Contains(reference))
				{
					this.Log().Error("Try to remove a content which is not in the stack (try do destroy a view from a previous instance of root view reference ?)");
					return;		// We are in an intermediate states
				}

				if (_stack.Count > 1)
				{
					await Unstack(ct, _currentDispatcher, reference, innerRemoving, usePageTransitions);
				}
				else
				{
					try
					{
						await Delete(ct, _currentRootReference, reference, innerRemoving);
					}
					finally
					{
						_currentRootReference = null;
						_rootReferenceObservable.OnNext(null);
						_currentDispatcher = null;
						_currentRoot = default(T);
						_currentContainer = null;
						_currentSubscriptions.Disposable = null;
					}
				}
			}
		}

		/// <summary>
		/// Request to create a new view/pane, into this presenter. Unstack or change the visible content if required.
		/// </summary>
		/// <typeparam name="TView"></typeparam>
		/// <param name="ct"></param>
		/// <param name="rootReference"></param>
		/// <param name="reference"></param>
		/// <param name="innerBringing"></param>
		/// <returns></returns>
		private async Task Create<TView>(CancellationToken ct, IViewReference<T> rootReference, ViewReference<TView> reference, FuncAsync<TView, ActionAsync> innerBringing) where TView : View
		{
			// 1. We won't the ability to dispatch to the root dispatcher early so we use root reference in this code.
			await rootReference.BringIntoView(ct, async (ct2, root) =>
			{
				// 2. Store some variables now that we have the root
				_currentDispatcher = root.GetDispatcherScheduler();
				_currentRoot = root;

				_currentContainer = _targetPanelSelector(root);
				_currentSubscriptions.Disposable = new CompositeDisposable(
					// 3. Initialize the behaviors
					_subscriptionFactories.Select(factory => factory(root))
				);

                // 4. Get the actual view
                var current = await reference.GetActualView(ct2);
				if (this.Log().IsInfoEnabled)
				{
					this.Log().InfoFormat("'{0}': Add the presenter to its parent, and add '{1}' ({2}) as child.", Name, reference.Id.Value, current.GetDebugIdentifier());
				}

				// 5. Create the entrance animation
				var animation = Entrance?.Invoke(_currentRoot, _currentContainer, current);

				// 6. Prepare reference animation (load it if needed)
				var innerBring = await innerBringing.SafeInvoke(ct2, reference.View);

				// 7. As far as animation are kind of atomic within the parent, add the reference within the collection, and the reference UI on the visual tree.
				//	  If any error occurs here, the rootReference._isDestroyed will be set to true -> root would have to be rebuilt on next attempt to bring view
				_stack.Add(reference);
				_currentContainer.Children.Add(current);
				_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());

				// 8. Use the defered action to allow current view/pane (and teamplate) to execute custom code on view load (e.g. animations)
				//	  BringIntoView will not complete until returned task has completed its execution.
				return Actions.CreateAsync(ct3 => EnumerableExtensions.RunAll(new[] { animation, innerBring }.Trim(), ct3));
			});
		}

		/// <summary>
		/// Stack given reference on top of the stack. Play transition animation if required.
		/// </summary>
		/// <typeparam name="TView"></typeparam>
		/// <param name="ct"></param>
		/// <param name="rootReference"></param>
		/// <param name="reference"></param>
		/// <param name="innerBringing"></param>
		/// <returns></returns>
		private async Task Stack<TView>(CancellationToken ct, IViewReference<T> rootReference, ViewReference<TView> reference, FuncAsync<TView, ActionAsync> innerBringing) where TView : View
		{
			// We won't the ability to dispatch to the root dispatcher early so we use root reference in this code.
			await rootReference.BringIntoView(ct, async (ct2, _) =>
			{
				// 1. Get the 'actual' view (the visible one, so either view or obfuscated.View, depending of its reference.Presenter).
				var previousReference = _stack.Last();
				var current = await reference.GetActualView(ct2);

				// 2. Wait for load async view/self animations
				if (reference == previousReference)	// The new view is already on top (probably when we have the same view loaded twice 'quickly').
				{
					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("'{0}': Request to stack view '{1}' ({2}), but it's already on top!", Name, reference.Id.Value, current.GetDebugIdentifier());
					}

					var inner = await innerBringing.SafeInvoke(ct2, reference.View);
					await inner.SafeInvoke(ct2);
				}
				else                                  // The new view becomes visible
				{
					var previous = GetRenderedView(previousReference);
					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("'{0}': Stack view '{1}' ({2}) over '{3}' ({4}).", Name, reference.Id.Value, current.GetDebugIdentifier(), previousReference.Id.Value, previous.GetDebugIdentifier());
					}

					var comparison = previousReference.Id.CompareTo(reference.Id);
					var direction = comparison == 0
						? TransitionDirection.Stay
						: comparison < 0
							? TransitionDirection.Forward
							: TransitionDirection.Backward;

					var animation = Transition?.Invoke(_currentRoot, _currentContainer, previous, current, direction) ?? Actions.NullAsync;

					var inner = await innerBringing.SafeInvoke(ct2, reference.View);

					// 3. As far as animation are kind of atomic within the parent, 
					//	  update the stack, and the visual tree.
					//	  If any error occurs here, the rootReference._isDestroyed will be set to true -> root would have to be rebuilt on next attempt to bring view

					_stack.Remove(reference);
					_stack.Add(reference);

					_currentContainer.Children.Add(current);
					_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());

					// 4. Play the animation
					try
					{
						await new[]
						{
							// Give a chance into/out animations to complete
							animation,
							// Finish animation async initialization
							inner,
						}
						.Trim()
						.RunAll(ct2);
					}
					finally
					{
						_currentContainer.Children.Remove(previous);
						_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());
					}
				}

				return null;
			});
		}

		/// <summary>
		/// Removes given content on top of the stack, and move the visible content to the previous content in stack.
		/// </summary>
		/// <returns></returns>
		private async Task Unstack<TView>(CancellationToken ct, IScheduler dispatcher, ViewReference<TView> reference, FuncAsync<TView, ActionAsync> innerRemoving, bool usePageTransitions = true) where TView : View
		{
			await dispatcher.Run(async ct2 =>
			{
				// If reference is the top one, the back stack will change the visible content,
				// so we play transition animation to remove it (if requested)
				if (_stack.Last() == reference)
				{
					_stack.Remove(reference);
	
					var removingView = GetRenderedView(reference);
					var desiredView = await _stack.Last().GetActualView(ct2);				// Get the previous one

					// 1. Gets async leave animation if any
					var animation = Actions.NullAsync;
					if (usePageTransitions && Transition != null)
					{
						// For back navigation, the desired content is on the 'top' of this presenter
						animation = Transition?.Invoke(_currentRoot, _currentContainer, removingView, desiredView, TransitionDirection.Backward);
					}

					// 2. Load inner animation
					var innerRemove = await innerRemoving.SafeInvoke(ct2, reference.View);

					// 3. Add desired view on top of the stack (but not in the visual tree, so the user won't see).
					//	  If any error occurs here, the rootReference._isDestroyed will be set to true -> root would have to be rebuilt on next attempt to unstack
					_currentContainer.Children.Add(desiredView);
					_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());

					// 4. Play the animation
					try
					{
						await new[]
						{
							// Give a chance into/out animations to complete
							animation,
							// Finish animation async initializationd
							innerRemove,
						}
						.Trim()
						.RunAll(ct2);
					}
					finally
					{
						_currentContainer.Children.Remove(removingView);
						_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());
					}
				}
				else
				{
					if (this.Log().IsInfoEnabled)
					{
						this.Log().InfoFormat("'{0}': Unstack view '{1}' which is not in visual tree ({2}).", Name, reference.Id.Value, FindRenderedView(reference).GetDebugIdentifier());
					}

					// If the content to remove is not the visible content, we simply remove it, without any animation.
					// We ignore the 'usePageTransitions' and don't play animation as it should be done only for back navigation
					_stack.Remove(reference);

					var innerRemove = await innerRemoving.SafeInvoke(ct2, reference.View);
					await innerRemove.SafeInvoke(ct2);
				}
			}, ct);
		}

		/// <summary>
		/// Remove this presenter from its parent (which means: destroy the root reference).
		/// </summary>
		private async Task Delete<TView>(CancellationToken ct, IViewReference<T> rootReference, ViewReference<TView> reference, FuncAsync<TView, ActionAsync> innerRemoving) where TView : View
		{
			await rootReference.Destroy(ct, async (ct2, _) =>
			{
				// Get the visible content
				var renderedView = GetRenderedView(reference);
				if (this.Log().IsInfoEnabled)
				{
					this.Log().InfoFormat("'{0}': Delete from parent presenter (and remove '{1}' ({2})).", Name, reference.Id.Value, renderedView.GetDebugIdentifier());
				}

				// Play leaving view/pane animation if any
				var animation = Exit?.Invoke(_currentRoot, _currentContainer, renderedView);

				// Finish to load animations
				var innerRemove = (await innerRemoving.SafeInvoke(ct2, reference.View));

				// 	  Be aware that parent will be destroyed REGARDLESS if any errors occurs during animation execution
				return Actions.CreateAsync(async ct3 =>
				{
					try
					{
						await new[]
						{
							animation, // Give a chance to leave transition to complete
							innerRemove // Finish animation async initialization
						}.Trim().RunAll(ct3);
					}
					finally
					{
						// After parent animations, we clear the container to remove everything into it
						// (Required only if animation load failed).
						_stack.Clear();

						_currentContainer.Children.Clear();
						_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());
					}
				});
			});
		}

		private async Task UpdateRenderedView<TView>(CancellationToken ct, ViewReference<TView> reference) where TView : View
		{
			using (await _gate.LockAsync(ct))
			{
				if (_currentDispatcher == null || _stack.Empty())
				{
					return; // Currently not rendered
				}

				await _currentDispatcher.Run(async ct2 =>
				{
					var isObfuscated = reference.IsObfuscated;
					var renderedView = FindRenderedView(reference);
					if (renderedView == null)
					{
						if (this.Log().IsInfoEnabled)
						{
							this.Log().InfoFormat("'{0}': Update rendered view of '{1}' which was not in visual tree (Obfuscated: {2}).", Name, reference.Id.Value, isObfuscated);
						}

						// The reference is not rendered, update the view directly
						await reference.Obfuscated.Update(ct2, isObfuscated, false);
					}
					else
					{
						var actualView = await reference.GetActualView(ct2);
						if (this.Log().IsInfoEnabled)
						{
							this.Log().InfoFormat("'{0}': Update rendered view of '{1}' (Obfuscated: {2}, rendered: {3}, updated: {4})", Name, reference.Id.Value, isObfuscated, renderedView.GetDebugIdentifier(), actualView.GetDebugIdentifier());
						}

						if (actualView == renderedView) // No change to the rendered view
						{
							await reference.Obfuscated.Update(ct2, isObfuscated, true);
						}
						else
						{
							// Change the rendered view, when the new one is loaded successfully, since due to async loading of 
							// obfuscation the updated view may be different on from containing panel at the time of callback call
							_currentContainer.Children.Add(actualView);
							_children.OnNext(_currentContainer.Children.Cast<View>().ToArray());
							try
							{
								await reference.Obfuscated.Update(ct2, isObfuscated, true);
							}
							finally
							{
								_currentContainer.Children.Remove(renderedView);
							}
						}
					}
				}, ct);
			}
		}

		private View GetRenderedView(IReference reference)
		{
			var view = FindRenderedView(reference);
			if (view == null)
			{
				throw new InvalidOperationException("Invalid State: Try to get the view of an item in stack which is not realized");
			}

			return view;
		}

		/// <summary>
		/// Get rendered view, or <c>null</c> if the view was not inside visual tree
		/// </summary>
		/// <param name="reference"></param>
		/// <returns></returns>
		private View FindRenderedView(IReference reference)
		{
			if (_currentContainer.Children.Contains(reference.View))
			{
				return reference.View;
			}
			else if (reference.Obfuscated != null && _currentContainer.Children.Contains(reference.Obfuscated.View))
			{
				return reference.Obfuscated.View;
			}

			return null;
		}

		private IObservable<Tuple<ViewState, View[]>> GetAndObserveChildren() => _getAndObserveChildren;

		private IObservable<Tuple<ViewState, View[]>> CreateChildrenObservable()
			=> _rootReferenceObservable
				.SelectManyDisposePrevious(rootReference => rootReference == null
					? Observable.Return(Tuple.Create(ViewState.Hidden, new View[0]), _stateBackgroundScheduler)
					: Observable.CombineLatest(rootReference.GetAndObserveState(), _children, Tuple.Create)
				)
				.ReplayOneRefCount(_stateBackgroundScheduler)
				;

		private interface IReference
		{
			/// <summary>
			/// Id of the view which is referenced
			/// </summary>
			IViewId Id { get; }

			/// <summary>
			/// The actual view which is inserted into the stack
			/// </summary>
			View View { get; }

			/// <summary>
			/// The reference to view being used in case of obfuscation.
			/// </summary>
			IViewObfuscator Obfuscated { get; }

			/// <summary>
			/// Gets the 'actual' view which will be inserted in visual tree (i.e.: may be Obfuscatred.View in case of obfuscation)
			/// </summary>
			/// <param name="ct"></param>
			/// <returns></returns>
			Task<View> GetActualView(CancellationToken ct);
		}

		private class ViewReference<TView> : IReference, IViewReference<TView>, IObfuscableViewReference<TView>, IDisposable where TView : View
		{
			private readonly ViewPresenter<T> _presenter;
			private readonly FuncAsync<TView> _viewProvider;
			private bool _isDestroyed;
			private readonly SerialDisposable _updateSubscription = new SerialDisposable();
			private int _obfuscatedCount;

			View IReference.View => View;

			public TView View { get; private set; }
			public IViewObfuscator Obfuscated { get; private set; }
			public IViewId Id { get; }

			public bool IsObfuscated => _obfuscatedCount > 0;

			public ViewReference(ViewPresenter<T> presenter, IViewId id, FuncAsync<TView> viewProvider)
			{
				Id = id;
				_presenter = presenter;
				_viewProvider = viewProvider;
			}

			public async Task BringIntoView(CancellationToken ct, FuncAsync<TView, ActionAsync> onBringingIntoView = null)
			{
				if (_isDestroyed)
				{
					throw new InvalidOperationException("View reference was destroyed");
				}

				await _presenter.BringIntoView(ct, this, onBringingIntoView);
			}

			public async Task Destroy(CancellationToken ct, FuncAsync<TView, ActionAsync> onRemoving = null, bool usePageTransitions = true)
			{
				_isDestroyed = true;
				_updateSubscription.Dispose();

				await _presenter.Destroy(ct, this, onRemoving, usePageTransitions);
			}

			public IDisposable Obfuscate()
			{
				if (Interlocked.Increment(ref _obfuscatedCount) == 1)
				{
					_updateSubscription.Disposable = _presenter._stateBackgroundScheduler.ScheduleTask((ct, _) => _presenter.UpdateRenderedView(ct, this));
				}

				return Disposable.Create(() =>
				{
					if (Interlocked.Decrement(ref _obfuscatedCount) == 0)
					{
						_updateSubscription.Disposable = _presenter._stateBackgroundScheduler.ScheduleTask((ct, _) => _presenter.UpdateRenderedView(ct, this));
					}
				});
			}

			public async Task<View> GetActualView(CancellationToken ct)
			{
				if (View == null)
				{
					View = await _viewProvider(ct);
				}

				// Note: We are not subscribed to obfuscation state update, so the obfuscator 
				//		 would have to be replaced on obfuscation state change (this can occur only
				//		 on app start when this change from stopped to running).
				if (IsObfuscated)
				{
					Obfuscated = _presenter.Obfuscation?.Invoke(View) ?? new BasicViewObfusctor(View);
					return Obfuscated.View;
				}
				// Return actual view, no obfuscation
				return View;
			}

			public IObservable<ViewState> GetAndObserveState() => _presenter.GetAndObserveChildren().Select(GetState).DistinctUntilChanged();

			private ViewState GetState(Tuple<ViewState, View[]> children)
			{
				if (_isDestroyed)
				{
					return ViewState.Destroyed;
				}

				if (View == null)
				{
					return ViewState.Hidden;
				}

				switch (children.Item1)
				{
					case ViewState.Hidden:
						// The container is hidden. Whatever we are into the children, 
						// we become hidden too (do not track future state until a new BringIntoView).
						return ViewState.Hidden;

					case ViewState.Covered:
						// The container is covered by another view/pane,
						if (!children.Item2.Contains(View))
						{
							// But is is no longer bellonging the container
							if (Obfuscated?.View == null || !children.Item2.Contains(Obfuscated.View))
							{
								// The container is hidden, we must also be hidden
								return ViewState.Hidden;
							}
						}
						
						// In any other cases, we are not visible anymore
						return ViewState.Covered;

					case ViewState.Visible:
						// The container becomes visible. 
						// If we are in its children, we become visible too
						var presenterIndex = children.Item2.IndexOf(View);
						var obfuscatorIndex = Obfuscated?.View?.SelectOrDefault(v => children.Item2.IndexOf(v)) ?? -1;

						// Last match on one of the child that is owner of the presenter
						var index = Math.Max(presenterIndex, obfuscatorIndex);
						return index < 0
							// We are not in children
							? ViewState.Hidden
							:
							index == children.Item2.Length - 1
								// We are the top most child
								? ViewState.Visible
								// We are under an other child
								: ViewState.Covered
							;

					case ViewState.Destroyed:
						// The container is closed, whatever we are into children, 
						// we are considered as closed as well.
						return ViewState.Destroyed;

					default:
						throw new ArgumentOutOfRangeException("Unknown state " + children.Item1);
				}
			}

			public void Dispose() => _updateSubscription.Dispose();
		}
	}
}
