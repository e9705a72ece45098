using System;

namespace velneNex.Umbrella
{
	/// <summary>
	/// Marks a member kept for older callers, with the code of the notice that tells what replaces it.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class LegacyAttribute : Attribute
	{
		public LegacyAttribute(string code)
		{
			Code = code;
		}

		public string Code { get; private set; }
	}
}
