/*
 * Members shared by every structured content item: name, label, placement definition, enability,
 * custom data and validation, which can be observed through ValidationResult or run on demand.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.StructuredContent.Fields
{
	public interface IContentFieldBase
	{
		string Name { get; }

		string Label { get; }

		IContentDefinition Definition { get; }

		/// <summary>
		/// Whether the item is enabled; <c>null</c> when nothing sets it.
		/// </summary>
		IObservable<bool> Enability { get; }

		IDictionary<string, object> CustomData { get; }

		IObservable<IRuleValidationResult[]> ValidationResult { get; }

		Task<IRuleValidationResult[]> ValidateRulesAndGetResults(CancellationToken ct, bool forced = false);
	}
}
