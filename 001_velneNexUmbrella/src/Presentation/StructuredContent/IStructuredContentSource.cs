using velneNex.Umbrella.Presentation.StructuredContent.Fields;

namespace velneNex.Umbrella.Presentation.StructuredContent
{
	/// <summary>
	/// What a structured content property holds: the root group of the form.
	/// </summary>
	public interface IStructuredContentSource
	{
		IContentGroup ContentRoot { get; }

		void SetEnability(bool isEnable);
	}
}
