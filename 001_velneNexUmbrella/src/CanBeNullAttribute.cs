using System;

namespace velneNex.Umbrella
{
	/// <summary>
	/// Says that null is an accepted value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}
}
