using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace velneNex.Umbrella.Presentation.PageState
{
	/// <summary>
	/// Values computed from a state for the queries that a view binds to (this["Query"]), with their changes.
	/// </summary>
	public interface IEnumObservableSource : INotifyPropertyChanged, IDisposable
	{
		object this[string query] { get; }

		IObservable<KeyValuePair<string, object>> ConditionChanged { get; }
	}
}
