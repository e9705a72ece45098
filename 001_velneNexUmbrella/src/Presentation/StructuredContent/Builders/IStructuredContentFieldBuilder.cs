/*
 * Builder settings of one form field: its data type, the dynamic property it binds to, an optional
 * reference data source, and its rules.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	public interface IStructuredContentFieldBuilder : IStructuredContentItemBuilder
	{
		Type DataType { get; }

		IObservable<object> ReferenceDataSource { get; set; }

		IDynamicProperty Property { get; }

		IList<IRule> Rules { get; }
	}
}
