/*
 * An item builder that also holds the builders of its child items.
 */
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	public interface IStructuredContentGroupBuilder : IStructuredContentItemBuilder
	{
		IList<IStructuredContentItemBuilder> Children { get; }
	}
}
