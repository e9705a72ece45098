namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
	/// <summary>
	/// A prerequisite which provides a parameter of the activity.
	/// </summary>
	public interface IActivityParameterPrerequisite : IActivityPrerequisite
	{
		/// <summary>
		/// Gets the name of the parameter.
		/// </summary>
		string Name { get; }
	}
}
