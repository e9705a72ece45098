using System;
using System.Reactive;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Adds the child view models of a view model, created when it is built.
	/// </summary>
	public interface IChildrenViewModelBuilder
	{
		IScheduler CreationScheduler { get; set; }

		IViewModelBuilder Parent { get; }

		IChildrenViewModelBuilder Add<T>(T instance, Action<T> onCreated = null, string viewName = null)
			where T : ViewModelBase;

		IChildrenViewModelBuilder Add<T>(Func<T> instanceFactory, Action<T> onCreated = null, string viewName = null)
			where T : ViewModelBase;
	}

	internal interface IChildrenViewModelBuilderInternal
	{
		Func<string, IAsyncValue<Unit>> ChildViewModelBuildOrchestration { get; }
	}
}
