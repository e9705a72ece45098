using System;

namespace velneNex.Umbrella.Presentation.StructuredContent.Fields
{
	public interface IContentGroup : IContentFieldBase, IDisposable
	{
		/// <summary>
		/// The visible children of the group.
		/// </summary>
		IObservable<IContentFieldBase[]> ChildrenSource { get; }
	}
}
