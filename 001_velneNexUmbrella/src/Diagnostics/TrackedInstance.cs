/*
 * Holds a weak reference to a tracked object with the tags it was recorded under.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using System;

	public class TrackedInstance
	{
		public WeakReference Instance { get; private set; }
		public string[] Tags { get; private set; }

		public TrackedInstance(WeakReference instance, string[] tags)
		{
			this.Instance = instance;
			this.Tags = tags;
		}
	}
}
