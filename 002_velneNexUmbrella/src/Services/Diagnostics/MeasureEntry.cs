/*
 * Holds one timing measurement: a name, the start time, the id of the thread it began on, and a
 * nullable duration, so an entry can exist without a measured length.
 */
using System;

namespace velneNex.Umbrella.Services.Diagnostics
{
	public class MeasureEntry
	{
		/// <summary>
		/// Gets or sets the name associated with this measure.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the exact time from which this measure was started.
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Gets or sets the measured duration.
		/// </summary>
		public TimeSpan? Duration { get; set; }

		/// <summary>
		/// Gets or sets the id of the thread in which this measure was started.
		/// </summary>
		public int ThreadId { get; set; }
	}
}
