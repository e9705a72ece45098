/*
 * Holds a build step and whether it may run after injection.
 */
using System;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Presentation.Light
{
	class BuildAction
	{
		public bool SupportsPostInjectionBuild { get; set; }
		public System.Action Action { get; set; }
	}
}
