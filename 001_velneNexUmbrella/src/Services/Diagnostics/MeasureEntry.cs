/*
 * Holds one timing measurement: name, optional duration, thread id, and a write-only start time.
 */
namespace velneNex.Umbrella.Services.Diagnostics
{
	using System;
	using Extensions;

	public class MeasureEntry
	{
		DateTime _startTime;

		public string Name { get; set; }

		public System.DateTime StartTime
		{
			set { _startTime = value; }
		}

		public TimeSpan? Duration { get; set; }

		public int ThreadId { get; set; }
	}
}
