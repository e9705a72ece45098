using System;

namespace velneNex.Umbrella.Binding
{
	/// <summary>
	/// Marks a property that views do not bind to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NonBindableAttribute : Attribute
	{
	}
}
