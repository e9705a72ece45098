using System;

namespace velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties
{
	/// <summary>
	/// When a dynamic property subscribes to its source, and how long it keeps it.
	/// </summary>
	[Flags]
	public enum DynamicPropertyBehavior
	{
		SubscribeOnCreate = 1,
		SubscribeOnGetValue = 2,
		SubscribeOnViewLoaded = 4,
		KeepAlive = 8,
		ReSubscribeOnCompleted = 16
	}

	public static class DynamicPropertiesConfiguration
	{
		public static DynamicPropertyBehavior DefaultDynamicPropertyBehavior { get; set; } = DynamicPropertyBehavior.SubscribeOnCreate;
	}
}
