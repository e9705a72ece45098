/*
 * Combinable flag options for a replay-one subject; Default sets none.
 */
using System;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Observables
{
	[Flags]
	public enum ReplayOneSubjectMode
	{
		Default = 0,
		FlushValueOnError = 1,
		FlushValueOnCompleted = 2
	}
}
