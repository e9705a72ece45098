using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace velneNex.Umbrella.Utilities.Services.ApplicationViewState
{
	/// <summary>
	/// A view state and the conditions on the screen size under which it applies.
	/// </summary>
	public class ViewState : IViewState, IViewStateBuilder
	{
		private readonly List<Func<Size, bool>> _conditions = new List<Func<Size, bool>>();

		public string Name { get; set; }

		public IViewStateBuilder AddCondition(Func<Size, bool> condition)
		{
			_conditions.Add(condition);
			return this;
		}

		/// <summary>
		/// Indicates whether all the conditions of this state are met by the given size.
		/// </summary>
		public bool EvaluateConditions(Size size) => _conditions.All(condition => condition(size));

		public override string ToString() => Name;
	}
}
