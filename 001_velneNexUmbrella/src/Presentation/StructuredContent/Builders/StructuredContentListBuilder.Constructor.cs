namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	using Light;
	using System;

	internal partial class StructuredContentListBuilder
	{
		private readonly IObservable<object[]> _viewModelsCollectionSource;
		private readonly Func<object, IDynamicProperty<IStructuredContentSource>> _subFormSelector;

		/// <summary>
		/// A list whose items each give the sub-form that the selector picks from the item.
		/// </summary>
		internal StructuredContentListBuilder(
			IStructuredContentGroupBuilder parent,
			string name,
			IObservable<object[]> viewModelsCollectionSource,
			Func<object, IDynamicProperty<IStructuredContentSource>> subFormSelector)
			: base(parent, name)
		{
			_viewModelsCollectionSource = viewModelsCollectionSource;
			_subFormSelector = subFormSelector;
		}
	}
}
