/*
 * Exposes the list builder's stream of view-model arrays and the selector that resolves one view
 * model into a sub-form content source; ListGroup awaits that selector for each added item.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	using Light;
	using System;

	internal partial class StructuredContentListBuilder : StructuredContentItemBuilder
	{
		internal IObservable<object[]> ViewModelsCollectionSource
		{
			get { return _viewModelsCollectionSource; }
		}

		internal Func<object, IDynamicProperty<IStructuredContentSource>> SubFormSelector
		{
			get { return _subFormSelector; }
		}
	}
}
