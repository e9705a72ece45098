/*
 * Exposes the stream of sub-form content sources that a SubFormGroup turns into its single child.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	using System;

	internal partial class StructuredContentSubFormBuilder : StructuredContentItemBuilder
	{
		internal IObservable<IStructuredContentSource> SubFormSource
		{
			get { return _subFormSource; }
		}
	}
}
