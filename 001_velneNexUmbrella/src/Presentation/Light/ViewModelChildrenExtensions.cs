/*
 * Lets a view model builder declare child view models. Children lazily creates one
 * ChildrenViewModelBuilder per owner, stored in the owner's VolatileStore, and registers its Build
 * as a build dependency of the parent. Each Add queues an async step, keyed by queue position, in
 * the owner's store. That step waits for an optional load task and creates the child. It then
 * copies navigation parameters and applies any builder function chained by AppendViewModelBuilder.
 * It also shares the parent's service locator and ties disposal to the parent, before setting the
 * parent's view on the child.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public static partial class ViewModelChildrenExtensions
	{
		public static IViewModelBuilder Children(this IViewModelBuilder builder, Func<IChildrenViewModelBuilder, IChildrenViewModelBuilder> selector)
		{
			var childrenBuilder = GetChildrenBuilder(builder);
			selector(childrenBuilder);
			return builder;
		}

		public static IChildrenViewModelBuilder CreationScheduler(this IChildrenViewModelBuilder builder, IScheduler scheduler)
		{
			builder.CreationScheduler = scheduler;
			return builder;
		}

		public static IChildrenViewModelBuilder AppendViewModelBuilder(this IChildrenViewModelBuilder builder, Func<IViewModelBuilder, IViewModelBuilder> selector)
		{
			// Functions compose in call order: after appending A then B, each child builder runs
			// B(A(vmb)).
			var previousBuilder = FindChildViewModelBuilder(builder.Parent);
			var combinedBuilder = previousBuilder == null
				? selector
				: new Func<IViewModelBuilder, IViewModelBuilder>(vmb => selector(previousBuilder(vmb)));

			SetChildViewModelBuilder(builder.Parent, combinedBuilder);

			return builder;
		}

		private static ChildrenViewModelBuilder GetChildrenBuilder(IViewModelBuilder parentBuilder)
		{
			// The factory runs only when no builder is stored under this key yet, so the build
			// dependency is registered once per owner.
			var builder = ((IViewModelExtensionSource)parentBuilder.Owner).VolatileStore.FindOrCreate("ViewModel.Children.Builder", () =>
				{
					var newBuilder = new ChildrenViewModelBuilder(parentBuilder);
					parentBuilder.RegisterBuildDependency(() => newBuilder.Build(), true);
					return newBuilder;
				});

			return (ChildrenViewModelBuilder)builder;
		}

		private static Func<IViewModelBuilder, IViewModelBuilder> FindChildViewModelBuilder(IViewModelBuilder builder)
		{
			// Returns null when nothing has been appended, and BuildChild then skips the extra
			// build step.
			return (Func<IViewModelBuilder, IViewModelBuilder>)((IViewModelExtensionSource)builder.Owner).VolatileStore.Lock.Read(s => s.GetValueOrDefault("ViewModel.Children.Builder.ViewModelBuilder"));
		}

		private static void SetChildViewModelBuilder(IViewModelBuilder builder, Func<IViewModelBuilder, IViewModelBuilder> buildingAction)
		{
			((IViewModelExtensionSource)builder.Owner).VolatileStore.Lock.Write(d => d["ViewModel.Children.Builder.ViewModelBuilder"] = buildingAction);
		}

		private partial class ChildrenViewModelBuilder : IChildrenViewModelBuilder, IChildrenViewModelBuilderInternal
		{
			private readonly IViewModelBuilder _parentBuilder;
			private Func<string, IAsyncValue<Unit>> _childViewModelBuildOrchestration;

			public ChildrenViewModelBuilder(IViewModelBuilder parentBuilder)
			{
				_parentBuilder = parentBuilder;
				// Children are created on the immediate scheduler unless CreationScheduler sets
				// another.
				CreationScheduler = Scheduler.Immediate;
			}

			public Func<string, IAsyncValue<Unit>> ChildViewModelBuildOrchestration
			{
				get { return _childViewModelBuildOrchestration; }
			}

			public IScheduler CreationScheduler { get; set; }

			public IViewModelBuilder Parent
			{
				get { return _parentBuilder; }
			}

			public IChildrenViewModelBuilder Add<T>(T instance, Action<T> onCreated = null, string viewName = null)
				where T : ViewModelBase
			{
				return Add(() => instance, onCreated, viewName);
			}

			public IChildrenViewModelBuilder Add<T>(Func<T> instanceFactory, Action<T> onCreated = null, string viewName = null)
				where T : ViewModelBase
			{
				Task loadedTask = null;

				// A named child waits for the orchestration's value for its name, turned into a
				// task, before it is built.
				if (ChildViewModelBuildOrchestration != null && viewName.HasValue())
				{
					loadedTask = ((IObservable<Unit>)ChildViewModelBuildOrchestration(viewName)).ToTask();
				}

				// The name is set before Build, onCreated and SetView run, so they all see it.
				Action<T> onInstanciated = created =>
				{
					if (viewName.HasValue())
					{
						created.Name = viewName;
					}
				};

				return Add(instanceFactory, loadedTask, onInstanciated, onCreated);
			}

			private IChildrenViewModelBuilder Add<T>(Func<T> instance, Task loaded, Action<T> onInstanciated, Action<T> onCreated)
				where T : ViewModelBase
			{
				// The key is the current count: with two children already queued, the third is
				// stored under "2".
				ChildrenToBuild[ChildrenToBuild.Count.ToString(CultureInfo.InvariantCulture)] = async () =>
				{
					if (loaded != null)
					{
						await loaded;
					}

					await BuildChild(instance, onInstanciated, onCreated);
				};

				return this;
			}

			private async Task BuildChild<T>(Func<T> instance, Action<T> onInstanciated, Action<T> onCreated) where T : ViewModelBase
			{
				// The steps run in a fixed order: create, copy navigation parameters, name, apply
				// the chained builder, set the service locator, tie disposal, call onCreated,
				// apply the parent's extensions, and set the view.
				var childViewModel = instance();

				childViewModel.AttachNavigationParametersFrom(_parentBuilder.Owner);

				if (onInstanciated != null)
				{
					onInstanciated(childViewModel);
				}

				var childBuilder = FindChildViewModelBuilder(Parent);
				if (childBuilder != null)
				{
					// The same function is stored on the child's builder before it is applied, so
					// the child's own children receive it too.
					childViewModel.Build(vmb =>
					{
						SetChildViewModelBuilder(vmb, childBuilder);
						childBuilder(vmb);

						return vmb;
					});
				}

				((Injectable)childViewModel).ServiceLocator = _parentBuilder.Owner.ServiceLocator;

				// The child is disposed along with the parent's subscriptions.
				childViewModel.DisposeWith(_parentBuilder.Owner.Subscriptions);
				
				if (onCreated != null)
				{
					onCreated(childViewModel);
				}

				((IViewModelExtensionProvider)_parentBuilder.Owner).ApplyExtensions(childViewModel);
				// If awaiting the parent's view fails, the error is logged and swallowed, and the
				// child stays built without a view.
				try
				{
					childViewModel.SetView(await _parentBuilder.Owner.View);
				}
				catch (Exception e)
				{
					this.Log().Error("Failed to set the view".InvariantCultureFormat(), e);
				}
			}
			
			/// <summary>
			/// The dictionary is created on first access. The code checks under the read lock and,
			/// if the entry is absent, stores a new dictionary under the write lock.
			/// </summary>
			private IDictionary<string, Func<Task>> ChildrenToBuild
			{
				get
				{
					var store = ((IViewModelExtensionSource)_parentBuilder.Owner).VolatileStore;
					return
						(IDictionary<string, Func<Task>>)
							store.Lock.Read(s => s.GetValueOrDefault("ViewModel.Children")) ??
							(IDictionary<string, Func<Task>>)store.Lock.Write(s => s["ViewModel.Children"] = new Dictionary<string, Func<Task>>());
				}
			}

			private IDisposable ScheduleCreateEvent(Func<Task> action)
			{
				return CreationScheduler.Schedule(action);
			}
		}
	}
}
