/*
 * Starts an activity asynchronously with optional named parameters, which may be left null, and
 * returns the resulting activity instance.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Activities
{
	public interface IActivityLauncher
	{
		Task<ActivityInstance> Start(CancellationToken ct, IActivity activity, IEnumerable<KeyValuePair<String, object>> parameters = null);
	}
}
