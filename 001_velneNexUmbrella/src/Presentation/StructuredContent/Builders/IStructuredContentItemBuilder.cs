using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	public interface IStructuredContentItemBuilder
	{
		/// <summary>
		/// The parent group builder; <c>null</c> for the root.
		/// </summary>
		IStructuredContentGroupBuilder Owner { get; }

		string Name { get; }

		string Label { get; set; }

		string TemplateName { get; set; }

		IObservable<bool> VisibilitySource { get; set; }

		IObservable<bool> EnabilitySource { get; set; }

		IObservable<ICommand> ContextualCommand { get; set; }

		/// <summary>
		/// <c>true</c> force item to be read only, <c>false</c> force item to be editable, <c>null</c> use the owner's.
		/// </summary>
		bool? IsReadonly { get; set; }

		IList<StructuredContentContainerDefinition> Containers { get; }

		IDictionary<string, object> CustomData { get; }
	}
}
