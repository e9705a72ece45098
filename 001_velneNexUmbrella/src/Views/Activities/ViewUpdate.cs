/*
 * Describes a view update: an instance, the activities to add and the instances to remove. The
 * copy constructor snapshots the source sequences into arrays and turns null into empty arrays;
 * the other constructor stores what it receives as is, nulls included.
 */
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using System.Linq;

namespace velneNex.Umbrella.Views.Activities
{
	public sealed class ViewUpdate : IViewUpdate
	{
		public ViewUpdate(IViewUpdate source)
		{
			this.Instance = source.Instance;
			this.Additionals = source.Additionals?.ToArray() ?? new IViewActivity[0];
			this.ToRemove = source.ToRemove?.ToArray() ?? new IViewActivityInstance[0];
		}

		public ViewUpdate(IViewActivityInstance instance, IViewActivity[] additionals = null, IViewActivityInstance[] toRemove = null)
		{
			this.Instance = instance;
			this.Additionals = additionals;
			this.ToRemove = toRemove;
		}

		public IViewActivityInstance Instance { get; set; }
		public IViewActivity[] Additionals { get; set; }
		public IViewActivityInstance[] ToRemove { get; set; }
	}
}
