/*
 * Change signal that callers can raise by hand through Invalidate.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Binding;

namespace velneNex.Umbrella.Dependencies
{
	public class Dependency : Changeable, IDependency
	{
		public virtual void Invalidate()
		{
			OnPropertyChanged();
		}
	}
}
