/*
 * A readable field whose value can also be set with SetNewValue.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Fields
{
	public interface IContentWritableField : IContentReadableField
	{
		void SetNewValue(object value);
	}
}
