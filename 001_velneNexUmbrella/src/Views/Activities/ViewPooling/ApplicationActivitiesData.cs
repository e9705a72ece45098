using System;
using System.Collections.Generic;
using velneNex.Umbrella.Patterns.Persistence;

namespace velneNex.Umbrella.Views.Activities.ViewPooling
{
	/// <summary>
	/// Represents the data of a complete application (i.e all activities).
	/// </summary>
	public class ApplicationActivitiesData : IVersionable
	{
		/// <summary>
		/// Gets or sets the version of the data.
		/// </summary>
		/// <remarks>This is used to ensure that the data content are the same format as this repository.</remarks>
		public int Version { get; set; }

		/// <summary>
		/// Gets or sets the dictionary of activities (i.e. the name).
		/// </summary>
		public IDictionary<string, ActivityData[]> Activities { get; set; }
	}
}
