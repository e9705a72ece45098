namespace velneNex.Umbrella.Presentation.StructuredContent.Builders {
    using System;
    using velneNex.Umbrella.Presentation.Light;
    
	internal class StructuredContentFieldBuilder : StructuredContentItemBuilder, IStructuredContentFieldBuilder {
		public StructuredContentFieldBuilder(IStructuredContentGroupBuilder parent, IDynamicProperty property, string name) : base(parent, name) {
			Property = property;
		}

		/// <summary>
		/// Gets or sets the data-type of the built field.
		/// </summary>
		/// <value>The type.</value>
		public Type DataType { get; set; }

		public IObservable<object> ReferenceDataSource { get; set; }

		/// <summary>
		/// Gets the dynamic property related to the built field.
		/// </summary>
		/// <value>The property.</value>
		public IDynamicProperty Property { get; private set; }
	}

	internal class StructuredContentFieldBuilder<T> : StructuredContentFieldBuilder, IStructuredContentFieldBuilder<T> {
		public StructuredContentFieldBuilder(IStructuredContentGroupBuilder parent, IDynamicProperty<T> property, string name) : base(parent, property, name) {
			DataType = typeof(T);
		}
	}
}
