/*
 * Connects a named dynamic property of a view model to a value source: either a subject builder
 * that pushes messages for as long as its subscription lives, or a task builder that produces one
 * message. Build registers the property on the owner, then uses the behavior flags to pick when to
 * connect: when the view loads, when the property is first read, or at once. These subscriptions
 * are tied to the owner's Subscriptions collection. Unless KeepAlive is set, subject connections
 * opened on load also end when the view unloads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Diagnostics.Eventing;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties
{
	internal class DynamicPropertyBuilder : IDynamicPropertyBuilder
	{
		public static class TraceProvider
		{
			public readonly static Guid Id = Guid.Parse(@"{6CA8C292-2D87-4AD0-BE5E-4ABC8B41ED30}");
		}

		private static readonly IEventProvider _trace = Diagnostics.Eventing.Tracing.Get(TraceProvider.Id);

		private IDynamicPropertiesViewModelBuilder _parentBuilder;

		private IDynamicProperty _registration;

		public DynamicPropertyBuilder(IDynamicPropertiesViewModelBuilder parent)
		{
			_parentBuilder = parent;
			PropertyBehavior = DynamicPropertiesConfiguration.DefaultDynamicPropertyBehavior;
		}

		public Func<ISubject<PropertyChangedMessage>, IDisposable> SubjectBuilder { get; set; }

		public Func<CancellationToken, Task<PropertyChangedMessage>> TaskBuilder { get; set; }

		public string PropertyName { get; set; }

		public DynamicPropertyBehavior PropertyBehavior { get; set; }

		public async Task Build(CancellationToken ct)
		{
			if (TaskBuilder != null && SubjectBuilder != null)
			{
				throw new InvalidOperationException("Cannot set both TaskBuiler and SubjectBuilder");
			}

			var owner = _parentBuilder.ParentBuilder.Owner;

            IViewModelExtensionSource extensionSource = owner;
			// Registration must come first, because both SubjectBuilder and GetTaskValue write
			// into _registration.Value.
			_registration = extensionSource.DynamicProperties.Register(PropertyName);

			if (IsSubscribeOnLoaded())
			{
				if (IsSubscribeOnGetValue())
				{
					throw new InvalidOperationException("SubscribeOnLoaded and IsSubscribeOnGet are mutually exclusive");
				}

				var propertySubscription = new SerialDisposable()
					.DisposeWith(owner.Subscriptions);

				// subscribe is declared before it is assigned so the lambda can call itself when
				// the source completes and ReSubscribeOnCompleted is set; each call replaces the
				// serial disposable's content, which disposes the previous subscription.
				Action subscribe = null;
				subscribe = () =>
				{
					propertySubscription.Disposable = owner.View
						.ToObservableWithCurrentSynchronizationContext()
						.SelectMany(view => GetViewLoaded(owner).SelectMany(_ => SubscribeToSource(owner)))
						.Subscribe(
							_ =>
							{
								if (IsResubscribeOnCompleted())
								{
									if (this.Log().IsDebugEnabled)
									{
										this.Log().DebugFormat("Subscription completed on {0} for {1}, resubscribing.", PropertyName, owner.GetType());
									}

									subscribe();
								}
								else
								{
									if (this.Log().IsDebugEnabled)
									{
										this.Log().DebugFormat("Subscription completed on {0} for {1}.", PropertyName, owner.GetType());
									}
								}
							},
							e =>
							{
								this.Log().Error("Subscription failed on {0} for {1}, resubscribing.".InvariantCultureFormat(PropertyName, owner.GetType()), e);
							});
				};

				subscribe();
			}
			else if (IsSubscribeOnGetValue())
			{
				if (IsSubscribeOnLoaded())
				{
					throw new InvalidOperationException("SubscribeOnLoaded and IsSubscribeOnGet are mutually exclusive");
				}

				// Defer waits until subscription time to ask the registration for its first-read
				// signal, and the chain connects to the source only after that signal arrives.
				new SerialDisposable()
					.DisposeWith(owner.Subscriptions)
					.Disposable = Observable.Defer(() => ((_IDynamicProperty)_registration).GetInitializedOnGetValue()
						.ToObservableWithCurrentSynchronizationContext()
						.SelectMany(_ => SubscribeToSource(owner)))
						.Subscribe(
							_ =>
							{
								if (this.Log().IsDebugEnabled)
								{
									this.Log().DebugFormat("Subscription completed on {0} for {1}.", PropertyName, owner.GetType());
								}
							},
							e =>
							{
								this.Log().Error("Subscription failed on {0} for {1}, resubscribing.".InvariantCultureFormat(PropertyName, owner.GetType()), e);
							});
			}
			else
			{
				// With neither flag set, the connection is made at once; for a task source, Build
				// does not return until the first value has been pushed.
				await Subscribe(ct);
			}
		}

		private IObservable<Unit> SubscribeToSource(ViewModelBase owner)
		{
			if (this.Log().IsDebugEnabled)
			{
				this.Log().DebugFormat("Subscribe to dynamic property {0} for {1}", PropertyName, owner.GetType());
			}

			if (SubjectBuilder != null)
			{
				var subscription = SubjectBuilder(_registration.Value);

				// Never does not end by itself, so the subject subscription lasts until TakeUntil
				// ends it on unload or, with KeepAlive, until the outer subscription is disposed;
				// Finally then disposes what SubjectBuilder returned.
				IObservable<Unit> keepAlive = GetKeepAliveObservable(owner)(Observable.Never<Unit>());

				return keepAlive.Finally(() =>
						{
							if (this.Log().IsDebugEnabled)
							{
								this.Log().DebugFormat("Disposing {0} for {1}", PropertyName, owner.GetType());
							}

							subscription.Dispose();
						});
			}
			else
			{
				// The task yields its one message, and Never then keeps the sequence open, so a
				// task source connected this way does not complete after its value arrives.
				return Observable
					.Concat(
						Observable.FromAsync(GetTaskValue),
						Observable.Never<Unit>()
					);
			}
		}

		private Func<IObservable<Unit>, IObservable<Unit>> GetKeepAliveObservable(ViewModelBase owner)
		{
			Func<IObservable<Unit>, IObservable<Unit>> withKeepAlive = source => source;

			if (!IsKeepAlive())
			{
				withKeepAlive = observable => observable.TakeUntil(GetViewUnloaded(owner));
			}

			return withKeepAlive;
		}

		/// <summary>
		/// Parent builder's scheduler if set, others owner's thread pool scheduler.
		/// </summary>
		private IScheduler SubscriptionScheduler => _parentBuilder.PropertyBuilderScheduler ?? _parentBuilder.ParentBuilder.Owner.ThreadPoolScheduler;

		private IObservable<Unit> GetViewUnloaded(ViewModelBase owner)
		{
			// With a name, only the unload of the element with that name counts; otherwise any
			// unload of the view does. Events are moved onto SubscriptionScheduler.
			if (owner.Name.HasValue())
			{
				return owner.View
					.ToObservableWithCurrentSynchronizationContext()
					.SelectMany(
						view => view.GetUnLoadedForElementName(owner.Name)
							.ObserveOn(SubscriptionScheduler)
					);
			}

			return owner.View
				.ToObservableWithCurrentSynchronizationContext()
				.SelectMany(
					view => view.Unloaded
						.ObserveOn(SubscriptionScheduler)
				);
		}

		private IObservable<Unit> GetViewLoaded(ViewModelBase owner)
		{
			IObservable<Unit> loaded;

			if (_parentBuilder.ViewLoadedProvider != null)
			{
				// A provider on the parent builder replaces the view's own loaded event; it
				// receives the owner's name, or the parent builder's name when the owner has none.
				loaded = _parentBuilder.ViewLoadedProvider(owner.Name.HasValue() ? owner.Name : _parentBuilder.ParentBuilder.Name);
			}
			else if (owner.Name.HasValue())
			{
				loaded = owner.View
					.ToObservableWithCurrentSynchronizationContext()
					.SelectMany(
						view => view.GetLoadedForElementName(owner.Name)
					);
			}
			else
			{
				loaded = owner.View
					.ToObservableWithCurrentSynchronizationContext()
					.SelectMany(view => view.Loaded);
			}

			// With KeepAlive the source is not dropped on unload, so only the first load triggers
			// a connection; later loads would otherwise open parallel ones through SelectMany.
			if (IsKeepAlive())
			{
				loaded = loaded.Take(1);
			}

			return loaded
				.ObserveOn(SubscriptionScheduler);
		}

		private bool IsResubscribeOnCompleted()
		{
			return ((PropertyBehavior & DynamicPropertyBehavior.ReSubscribeOnCompleted) != 0);
		}

		private bool IsKeepAlive()
		{
			return ((PropertyBehavior & DynamicPropertyBehavior.KeepAlive) != 0);
		}

		private bool IsSubscribeOnGetValue()
		{
			return ((PropertyBehavior & DynamicPropertyBehavior.SubscribeOnGetValue) != 0);
		}

		private bool IsSubscribeOnLoaded()
		{
			return ((PropertyBehavior & DynamicPropertyBehavior.SubscribeOnViewLoaded) != 0);
		}

		private async Task Subscribe(CancellationToken ct)
		{
			if (SubjectBuilder != null)
			{
				using (WriteTrace(2, 3))
				{
					var owner = _parentBuilder.ParentBuilder.Owner;
					var subscription = SubjectBuilder(_registration.Value);

					if (this.Log().IsDebugEnabled)
					{
						this.Log().Debug($"Subscribe to dynamic property {PropertyName}");
					}

					// Unlike the on-load path, this disposal is tied only to the owner's
					// subscriptions and not to view unload.
					Actions.ToDisposable(() =>
						{
							if (this.Log().IsDebugEnabled)
							{
								this.Log().Debug($"Disposing {PropertyName}");
							}

							subscription.Dispose();
						}
					).DisposeWith(owner.Subscriptions);
				}
			}
			else
			{
				using (WriteTrace(4, 5))
				{
					await GetTaskValue(ct);
				}
			}
		}

		private async Task GetTaskValue(CancellationToken ct)
		{
			// When SubscribeOnGetValue is set, the value is computed only after the property's
			// first read.
			if (IsSubscribeOnGetValue())
			{
				await ((_IDynamicProperty)_registration).GetInitializedOnGetValue();
			}

			using (WriteTrace(2, 3))
			{
				var msg = await TaskBuilder(ct);
				_registration.Value.OnNext(msg);
			}
		}

		IDisposable WriteTrace(int eventStartId, int eventStopId)
		{
			// When tracing is off this returns null, which a using statement accepts without
			// disposing anything.
			if (_trace.IsEnabled)
			{
				return _trace.WriteEventActivity(eventStartId, eventStopId, _parentBuilder.ParentBuilder.Owner.ToString(), _registration.Name);
			}
			else
			{
				return null;
			}
		}
	}
}
