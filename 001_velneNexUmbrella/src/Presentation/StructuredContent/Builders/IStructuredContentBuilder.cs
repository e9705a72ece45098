using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	/// <summary>
	/// The root builder of a structured content: building it puts the source in its property.
	/// </summary>
	public interface IStructuredContentBuilder : IStructuredContentGroupBuilder, Builder.IBuilder
	{
		/// <summary>
		/// The view model that holds the structured content property.
		/// </summary>
		ViewModelBase HostViewModel { get; }
	}
}
