using System;
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation.StructuredContent.Fields
{
	public interface IContentReadableField : IContentFieldBase
	{
		/// <summary>
		/// The values of the field, less those the field itself set after the first.
		/// </summary>
		IObservable<object> Values { get; }

		IObservable<object> Reference { get; }

		Type Type { get; }

		IObservable<ICommand> ContextualCommand { get; }
	}
}
