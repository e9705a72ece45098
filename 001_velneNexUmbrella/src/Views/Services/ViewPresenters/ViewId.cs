namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System;
	using System.Collections.Concurrent;
	using velneNex.Umbrella.Extensions;

	/// <summary>
	/// Represents an identifier for a view provider.
	/// </summary>
	/// <remarks>
	/// The identifier is kind of an ordered string which allows to redraw the views in the correct order (by comparing them).
	/// If possible,  please provide a valid string value ver the value property as we need this for debugging.
	/// </remarks>
	public class ViewId : IViewId, IComparable<IViewId>
	{
		private readonly int _priority;

		public ViewId(string value, int priority)
		{
			_priority = priority;
			Value = value;
		}

		#region IViewId Members

		public string Value { get; }

		public int CompareTo(IViewId other)
			=> _priority.CompareTo((other as ViewId)?._priority ?? 0);

		#endregion
	}
}
