/*
 * Marks a value as the input to the conversion extension methods.
 */
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Conversion
{
	public class ConversionExtensionPoint : ExtensionPoint<object>
	{
		public ConversionExtensionPoint(object value)
			: base(value)
		{
		}
	}
}
