/*
 * Immutable description of a view activity: name, view model type, prerequisites, dependencies and
 * home and top flags, with identity based on the name alone.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public sealed class ViewActivity : IActivity, IViewActivity
	{
		private readonly bool _isHome;
		private readonly bool _isTop;

		public ViewActivity(string name, Type viewModel, IActivityPrerequisite[] prerequisites, IViewActivity[] dependencies, bool isHome = false, bool isTop = false)
		{
			_isHome = isHome;
			_isTop = isTop;
			Name = name;
			ViewModel = viewModel;
			Prerequisites = prerequisites;
			Dependencies = dependencies;
		}

		public string Name { get; }

		public ActivityMultiplicity Multiplicity { get; }

		public Type ViewModel { get; }

		public IEnumerable<IActivityPrerequisite> Prerequisites { get; }

		public IEnumerable<IViewActivity> Dependencies { get; }

		public bool IsHome() => _isHome;

		public bool IsTop() => _isTop;

		/// <summary>
		/// Names are compared ignoring case, so activities named Search and search are equal and
		/// hash alike whatever their other members; Name must be non-null for both methods.
		/// </summary>
		public override bool Equals(object obj) => (obj is ViewActivity comparedTo) && Name.Equals(comparedTo.Name, StringComparison.OrdinalIgnoreCase);
		public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
	}
}
