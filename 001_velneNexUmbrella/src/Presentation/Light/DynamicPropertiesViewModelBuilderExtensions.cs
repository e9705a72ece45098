/*
 * Attaches a dynamic-properties sub-builder to a view-model builder and runs it when the parent
 * builder builds. Properties fetches or creates a DynamicPropertiesViewModelBuilder stored under a
 * fixed key in the owner's VolatileStore, and registers its Build with the parent builder when it
 * is first created. Callers queue property actions and resolver factories through AddProperty and
 * AddResolver. Build later schedules each property action, ties the scheduled handles to the
 * owner's subscriptions, and registers each resolver's provider with the owner's
 * DynamicProperties. WithDefaultBehavior wraps a sub-builder so the properties it queues start
 * with a given behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class DynamicPropertiesViewModelBuilderExtensions
	{
		/// <summary>
		/// The selector's return value is discarded and the parent builder is returned, so chaining
		/// continues on the view-model builder. A null selector still creates the sub-builder and
		/// its build dependency.
		/// </summary>
		public static IViewModelBuilder Properties(this IViewModelBuilder builder, Func<IDynamicPropertiesViewModelBuilder, IDynamicPropertiesViewModelBuilder> selector = null)
		{
			var propertiesBuilder = GetBuilder(builder);

			if (selector != null)
			{
				selector(propertiesBuilder);
			}

			return builder;
		}

		private static DynamicPropertiesViewModelBuilder GetBuilder(IViewModelBuilder parentBuilder)
		{
			// The store key is the same for every call, so later Properties calls on the same
			// owner that find the stored instance add to the same queues instead of creating a
			// second builder.
			return (DynamicPropertiesViewModelBuilder)((IViewModelExtensionSource)parentBuilder
				.Owner)
				.VolatileStore
				.FindOrCreate(
					"ViewModel.DynamicProperties.Builder",
					() =>
						{
							//this is a little annoying, since we have to pass the parent builder into the builder 
							//since the interface for IDynamicPropertiesViewModelBuilder is public and taking it directly
							//would expose it to consumer.  However, IViewModelBuilder isn't part of the interface since 
							//there may be other mechanisms to include extension points on IViewModelBuilder

							var newBuilder = new DynamicPropertiesViewModelBuilder(parentBuilder);

							// Build is deferred until the parent builder runs its dependencies, so
							// properties queued between this call and that point are still built.
							parentBuilder.RegisterBuildDependency(
								() =>
									{
										newBuilder.Build();
									},
								false);

							return newBuilder;
						});
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IDynamicPropertiesViewModelBuilder WithDefaultBehavior(this IDynamicPropertiesViewModelBuilder builder,
		                                                                     DynamicPropertyBehavior behavior)
		{
			// The decorator is returned in place of the original builder, so only AddProperty
			// calls made through the returned object get the behavior.
			return new DefaultBehaviorDynamicPropertiesViewModelBuilder(builder, behavior);
		}

		/// <summary>
		/// Holds queued property actions and resolver factories until Build runs them.
		/// </summary>
		private class DynamicPropertiesViewModelBuilder : IDynamicPropertiesViewModelBuilder
		{
			private readonly List<Action<IDynamicPropertyBuilder>> _propertyBuilders =
				new List<Action<IDynamicPropertyBuilder>>();

			private readonly List<Func<IOnDemandDynamicPropertyProvider>> _onDemandeResolvers =
				new List<Func<IOnDemandDynamicPropertyProvider>>();

			private readonly IViewModelBuilder _parentBuilder;

			public DynamicPropertiesViewModelBuilder(IViewModelBuilder parentBuilder)
			{
				_parentBuilder = parentBuilder;
			}

			internal void Build()
			{
				// Falls back to the default scheduler when no PropertyBuilderScheduler is set.
				var buildScheduler = PropertyBuilderScheduler ?? Concurrency.Schedulers.Default;

				// Each queued action gets its own scheduled work item with a fresh
				// DynamicPropertyBuilder, so the properties build independently of each other.
				// ToArray schedules all of them now rather than leaving the work to a later
				// enumeration.
				var builders = _propertyBuilders
					.Select(
						propertyBuilder =>
						buildScheduler.Schedule(async ct =>
							{
								var propertyData = new DynamicPropertyBuilder(this);
								propertyBuilder(propertyData);

								await propertyData.Build(ct);
							}))
					.ToArray();

				// The scheduled handles go into the owner's subscriptions, so their lifetime
				// follows the owner's.
				ParentBuilder.Owner.Subscriptions.Add(new CompositeDisposable(builders));

				// Make sure that the default resolution view-model property is available.
				IDynamicProperties properties = ((IViewModelExtensionSource)ParentBuilder.Owner).DynamicProperties;

				// Resolver factories are invoked here at build time, not when they are added.
				_onDemandeResolvers.ForEach(resolver => properties.Register(resolver()));
			}

			public IViewModelBuilder ParentBuilder
			{
				get { return _parentBuilder; }
			}

			public void AddProperty(Action<IDynamicPropertyBuilder> propertyBuilder)
			{
				_propertyBuilders.Add(propertyBuilder);
			}

			public void AddResolver(Func<IOnDemandDynamicPropertyProvider> resolver)
			{
				_onDemandeResolvers.Add(resolver);
			}

			public IScheduler PropertyBuilderScheduler { get; private set; }
			public Func<string, IObservable<Unit>> ViewLoadedProvider { get; private set; }
		}

		/// <summary>
		/// Forwards every member to the inner builder and changes only AddProperty.
		/// </summary>
		private class DefaultBehaviorDynamicPropertiesViewModelBuilder : IDynamicPropertiesViewModelBuilder
		{
			private readonly IDynamicPropertiesViewModelBuilder _inner;

			private readonly DynamicPropertyBehavior _behavior;

			public DefaultBehaviorDynamicPropertiesViewModelBuilder(IDynamicPropertiesViewModelBuilder inner, DynamicPropertyBehavior behavior)
			{
				_inner = inner;
				_behavior = behavior;
			}

			public void AddProperty(Action<IDynamicPropertyBuilder> builder)
			{
				_inner.AddProperty(
					dp =>
						{
							// The behavior is set before the caller's action runs, so the action
							// can still add or clear flags. For example, SubscribeOnGetValue then
							// removes SubscribeOnCreate.
							dp.PropertyBehavior = _behavior;
							builder(dp);
						});
			}

			public void AddResolver(Func<IOnDemandDynamicPropertyProvider> resolver)
			{
				_inner.AddResolver(resolver);
			}

			public IViewModelBuilder ParentBuilder
			{
				get { return _inner.ParentBuilder; }
			}

			public IScheduler PropertyBuilderScheduler
			{
				get { return _inner.PropertyBuilderScheduler; }
			}

			public Func<string, IObservable<Unit>> ViewLoadedProvider
			{
				get { return _inner.ViewLoadedProvider; }
			}
		}
	}
}
