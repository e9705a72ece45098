namespace velneNex.Umbrella.Presentation.StructuredContent
{
	using System.ComponentModel;
	using velneNex.Umbrella.Presentation.Light;
	using velneNex.Umbrella.Presentation.StructuredContent.Builders;

	/// <summary>
	/// This class is used in the model only to know the ordering of the containers.
	///	Only name must be used for the referencing, as other property must not be modified on a live binding.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class StructuredContentContainerDefinition
	{
		public StructuredContentContainerDefinition(string name, double priority = 0)
		{
			Name = name;
			Priority = priority;
		}

		public double Priority { get; private set; }
		public string Name { get; private set; }
	}
}
