/*
 * Letter casing choice for text conversion.
 */
namespace velneNex.Umbrella.Views.Converters
{
	public enum CasingType
	{
		UpperCase,
		LowerCase
	}
}
