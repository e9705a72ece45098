namespace velneNex.Umbrella.Presentation.StructuredContent.Fields
{
	public interface IContentDefinition
	{
		string TemplateName { get; }

		/// <summary>
		/// The names of the containers the field is placed in, by priority.
		/// </summary>
		string[] Containers { get; }
	}
}
