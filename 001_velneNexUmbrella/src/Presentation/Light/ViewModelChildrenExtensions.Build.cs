/*
 * Build moves the pending child creators out of the owner's volatile store under its write lock.
 * It then schedules each creation after the lock is released and ties each scheduled subscription
 * to the owner's Subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public static partial class ViewModelChildrenExtensions
	{
		private partial class ChildrenViewModelBuilder
		{
			/// <summary>
			/// Creates the children added since the last build, in the order they were added.
			/// </summary>
			public void Build()
			{
				Func<Task>[] children = null;
				((IViewModelExtensionSource)_parentBuilder.Owner).VolatileStore.Lock.Write(store =>
				{
					var toBuild = (IDictionary<string, Func<Task>>)store.GetValueOrDefault("ViewModel.Children");
					if (toBuild != null)
					{
						// Keys are parsed as invariant integers, so "2" comes before "10"; a key
						// that is not an integer makes int.Parse throw while the lock is held.
						children = toBuild.OrderBy(child => int.Parse(child.Key, CultureInfo.InvariantCulture)).Select(child => child.Value).ToArray();
						// Clearing inside the same lock means a later Build creates only the
						// children added after this one.
						toBuild.Clear();
					}
				});

				// children stays null when the store has no "ViewModel.Children" entry.
				foreach (var child in children ?? new Func<Task>[0])
				{
					ScheduleCreateEvent(child).DisposeWith(_parentBuilder.Owner.Subscriptions);
				}
			}
		}
	}
}
