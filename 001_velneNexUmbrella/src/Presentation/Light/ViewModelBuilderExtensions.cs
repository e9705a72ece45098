/*
 * Fluent extensions for configuring a view model builder; each returns the same builder so calls
 * chain. Loaded registers a deferred build action that awaits the owner's view and then runs the
 * handler on every Loaded event, logging errors and tying subscriptions to the owner's lifetime.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Extension methods about <see cref="IViewModelBuilder"/>
	/// </summary>
	public static class ViewModelBuilderExtensions
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IViewModelBuilder Name(this IViewModelBuilder builder, string name)
		{
			builder.Name = name;
			return builder;
		}

		/// <summary>
		/// Adapter for handlers that need only the cancellation token; the first-load flag is
		/// dropped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IViewModelBuilder Loaded(this IViewModelBuilder builder, System.Func<CancellationToken, Task> loadedAction)
			=> Loaded(builder, (ct, _) => loadedAction(ct));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IViewModelBuilder Loaded(this IViewModelBuilder builder, LoadedAsyncActionHandler loadedAction)
		{
			builder.RegisterBuildDependency(
				() => Schedulers
					.Default
					.Schedule(async ct =>
					{
						var view = await builder.Owner.View;

						// Shared by every Loaded event of this view; it is read and then cleared
						// before each call, so only the first invocation receives true.
						var firstLoad = true;

						view
							.Loaded
							.SelectManyDisposePrevious(async (_, ct2) =>
							{
								var isFirstLoad = firstLoad;
								firstLoad = false;
								await loadedAction(ct2, isFirstLoad);
								return Unit.Default;
							})
							.Subscribe(
								_ => { },
								e => builder.Owner.Log().Error(e)
							)
							.DisposeWith(builder.Owner.Subscriptions);
					})
					.DisposeWith(builder.Owner.Subscriptions),
				supportsPostInjectionBuild: false
			);

			return builder;
		}
	}
}
