/*
 * Gives the current time, the UTC time and today's date.
 */
using System;

namespace velneNex.Umbrella.Calendar
{
	public interface IClock
	{
		DateTime Now { get; }

		DateTime UtcNow { get; }

		DateTime Today { get; }
	}
}
