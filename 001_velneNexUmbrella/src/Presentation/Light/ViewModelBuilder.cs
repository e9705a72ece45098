/*
 * Holds the build configuration of one view model: a name, a view-event flag defaulted from shared
 * configuration, a synchronized property store and an ordered list of deferred build actions.
 * Actions are registered first and run later by BuildDependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	internal class ViewModelBuilder : IViewModelBuilder
	{
		public ViewModelBuilder(ViewModelBase owner)
		{
			Owner = owner;
			RaiseViewEvents = ViewModelBaseConfiguration.RaiseViewEventsDefault;
		}

		public ViewModelBase Owner { get; private set; }

		public bool? RaiseViewEvents { get; set; }

		public string Name { get; set; }

		public SynchronizedDictionary<string, object> PropertyStore { get { return _propertyStore; } }

		/// <summary>
		/// A post-injection build runs only the actions flagged as supporting it, while an ordinary
		/// build runs all of them, in registration order.
		/// </summary>
		internal void BuildDependencies(bool isPostInjectionBuild)
		{
			_buildActions
				.Where(x => !isPostInjectionBuild || x.SupportsPostInjectionBuild)
				.ForEach(buildAction => buildAction.Action());
		}

		public void RegisterBuildDependency(Action action, bool supportsPostInjectionBuild)
		{
			_buildActions.Add(new BuildAction() { Action = action, SupportsPostInjectionBuild = supportsPostInjectionBuild });
		}

		private SynchronizedDictionary<string, object> _propertyStore = new SynchronizedDictionary<string, object>();
		private readonly List<BuildAction> _buildActions = new List<BuildAction>();
	}
}
