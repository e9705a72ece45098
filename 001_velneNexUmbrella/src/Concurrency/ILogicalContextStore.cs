/*
 * Stores named call-context data slots; a slot is set through an updater from one data value to
 * another, looked up by type, and Values lists every pair.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Concurrency
{
	public interface ILogicalContextStore
	{
		void SetDataSlot(string name, Func<ICallContextData, ICallContextData> dataUpdater);
		T FindDataSlot<T>(string name) where T : ICallContextData;

		IEnumerable<KeyValuePair<string, ICallContextData>> Values { get; }
	}
}
