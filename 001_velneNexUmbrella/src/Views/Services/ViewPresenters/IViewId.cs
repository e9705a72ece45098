/*
 * A string-valued view identifier that is comparable to other identifiers.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System;

	public interface IViewId : IComparable<IViewId>
	{
		string Value { get; }
	}
}
