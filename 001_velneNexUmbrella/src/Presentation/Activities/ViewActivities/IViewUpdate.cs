namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	/// <summary>
	/// An update of the views: the instance to show, the activities to show with it and the instances to remove.
	/// </summary>
	public interface IViewUpdate
	{
		IViewActivityInstance Instance { get; }

		IViewActivity[] Additionals { get; }

		IViewActivityInstance[] ToRemove { get; }
	}
}
