/*
 * Adds a child view model and also exposes it as a property of the parent. A replay-one subject on
 * the owner's thread pool scheduler receives the child once it is created, and the parent attaches
 * that subject under propertyName.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class ChildrenViewModelBuilderExtensions
	{
		public static IChildrenViewModelBuilder Add<T>(this IChildrenViewModelBuilder builder, string propertyName, T instance, Action<T> onCreated = null, string viewName = null)
			where T : ViewModelBase
		{
			var subject = new ReplayOneSubject<object>(builder.Parent.Owner.ThreadPoolScheduler);

			builder.Add<T>(instance, vm =>
				{
					// The child is pushed before onCreated runs, so the property already holds it
					// if the callback throws.
					subject.OnNext(vm);
					if (onCreated != null)
					{
						onCreated(vm);
					}
				}, viewName);

			builder
				.Parent
				.Properties(b => b.Attach<object>(propertyName, () => subject));

			return builder;
		}
	}
}
