namespace velneNex.Umbrella.Presentation.StructuredContent.Builders {
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using System;
	using System.Reactive.Linq;
	using velneNex.Umbrella.Presentation.Light;
	using velneNex.Umbrella.Extensions;

	internal abstract class StructuredContentItemBuilder : IStructuredContentItemBuilder {
		private readonly Lazy<List<StructuredContentContainerDefinition>> _containers = new Lazy<List<StructuredContentContainerDefinition>>(
			() => new List<StructuredContentContainerDefinition>(2));
		private readonly Lazy<List<IRule>> _rules = new Lazy<List<IRule>>(
			() => new List<IRule>(3));
		private readonly Lazy<IDictionary<string, object>> _customData = new Lazy<IDictionary<string, object>>(
			() => new Dictionary<string, object>(3));

		protected StructuredContentItemBuilder(IStructuredContentGroupBuilder parent, string name) {
			Owner = parent;
			Name = name;
        }

        /// <summary>
        /// The parent group builder.
        /// </summary>
        /// <value>The owner.</value>
		public IStructuredContentGroupBuilder Owner { get; private set; }

		/// <summary>
		/// The built field name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; private set; }

		/// <summary>
		/// The built field label.
		/// </summary>
		/// <value>The label.</value>
		public string Label { get; set; }

		/// <summary>
		/// The built field template name.
		/// </summary>
		/// <value>The template name.</value>
		public string TemplateName { get; set; }

		/// <summary>
		/// The built field visibility observable source.
		/// </summary>
		/// <value>The actual observable source.</value>
		public IObservable<bool> VisibilitySource { get; set; }

		/// <summary>
		/// The built field enability observable source.
		/// </summary>
		/// <value>The actual observable source.</value>
		public IObservable<bool> EnabilitySource { get; set; }

		/// <summary>
		/// The built field contextual command observable source.
		/// </summary>
		/// <value>The actual observable source.</value>
		public IObservable<ICommand> ContextualCommand { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this field is readonly or not.
		/// </summary>
		/// <c>null</c> mean that the field must take the way the form is rendered.
		/// <value><c>true</c> force item to be read only, <c>false</c> force item to be editable, <c>null</c> use the default value.</value>
		public bool? IsReadonly { get; set; }

		/// <summary>
		/// Gets the list of containers where the built field must be placed.
		/// </summary>
		/// <value>The containers.</value>
		public IList<StructuredContentContainerDefinition> Containers => _containers.Value;

		internal StructuredContentContainerDefinition[] GetContainers() =>
			!_containers.IsValueCreated
				? new StructuredContentContainerDefinition[0]
				: Containers.ToArray();

		/// <summary>
		/// Gets the built field list of rules.
		/// </summary>
		/// <value>The rules.</value>
		public IList<IRule> Rules => _rules.Value;

		public IDictionary<string, object> CustomData => _customData.Value;
	}
}
