/*
 * Builds a named group that holds an ordered list of child item builders.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders {
	using System.Collections.Generic;

	internal class StructuredContentGroupBuilder : StructuredContentItemBuilder, IStructuredContentGroupBuilder {
		internal StructuredContentGroupBuilder(IStructuredContentGroupBuilder parent, string name) : base(parent, name) {
			// Created here rather than lazily like the base class lists, so Children is never
			// null.
			Children = new List<IStructuredContentItemBuilder>();
		}

		public IList<IStructuredContentItemBuilder> Children { get; private set; }
	}
}
