/*
 * Generic form of the field builder; it adds no members to the untyped interface.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	public interface IStructuredContentFieldBuilder<T> : IStructuredContentFieldBuilder
	{
	}
}
