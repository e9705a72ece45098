namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	using System;

	internal partial class StructuredContentSubFormBuilder
	{
		private readonly IObservable<IStructuredContentSource> _subFormSource;

		/// <summary>
		/// A sub-form whose content is the root of the last source given.
		/// </summary>
		internal StructuredContentSubFormBuilder(IStructuredContentGroupBuilder parent, string name, IObservable<IStructuredContentSource> subFormSource)
			: base(parent, name)
		{
			_subFormSource = subFormSource;
		}
	}
}
