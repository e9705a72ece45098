using System;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Builds a view model: its parts register the actions that run when it is injected.
	/// </summary>
	public interface IViewModelBuilder
	{
		ViewModelBase Owner { get; }

		string Name { get; set; }

		/// <summary>
		/// Registers an action to run at injection; with supportsPostInjectionBuild it also runs after each later Build.
		/// </summary>
		void RegisterBuildDependency(Action action, bool supportsPostInjectionBuild = false);
	}
}
