/*
 * A type with only a private constructor, so code outside it cannot create instances.
 */
namespace velneNex.Umbrella
{
	public class Null
	{
		private Null() { } //Keeps it from being constructed
	}
}
