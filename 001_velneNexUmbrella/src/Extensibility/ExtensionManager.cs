/*
 * Keeps a list of extensions applied to one target object. ExtensionManager<TTarget> applies each
 * extension to its target when it registers it, then stores it. The extension methods search that
 * list for the first extension assignable to a requested type. FindOrCreateExtension creates and
 * registers one through a factory when none matches, while GetRequiredExtension throws instead.
 */
using velneNex.Umbrella.Diagnostics;
using velneNex.Umbrella.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace velneNex.Umbrella.Extensibility
{
	public static class ExtensionManagerExtensions
	{
		public static TExtension FindOrCreateExtension<TExtension>(this IExtensionManager extensionManager, Func<TExtension> factory)
			where TExtension : IExtension
		{
			// Matching uses IsAssignableFrom on the runtime type, so any subclass or implementer
			// of TExtension matches, and the earliest registered one is returned.
			var extension = extensionManager.GetRegisteredExtensions()
				.Where(e => typeof(TExtension).IsAssignableFrom(e.GetType())).FirstOrDefault()
				.SelectOrDefault(x => (TExtension)x);

			if (extension == null)
			{
				extension = factory();
				extensionManager.RegisterExtension(extension);
			}

			return extension;
		}

		public static TExtension GetRequiredExtension<TExtension>(this IExtensionManager extensionManager)
			where TExtension : IExtension
		{
			var extension = extensionManager.GetRegisteredExtensions()
				.Where(e => typeof(TExtension).IsAssignableFrom(e.GetType())).FirstOrDefault()
				.SelectOrDefault(x => (TExtension)x);

			if (extension == null)
			{
				throw new InvalidOperationException("Extension of type {0} has not been registered".InvariantCultureFormat(typeof(TExtension).FullName));
			}

			return extension;
		}
	}

	public class ExtensionManager<TTarget> : IExtensionManager<TTarget>, IExtensionManager
	{
		private IList<IExtension<TTarget>> _extensions = new List<IExtension<TTarget>>();

		public ExtensionManager(TTarget target)
		{
			Target = target;
		}

		public void RegisterExtension(IExtension<TTarget> extension)
		{
			// ApplyTo runs before the extension is stored, so if it throws, the extension is never
			// listed. Duplicates are not checked.
			extension.ApplyTo(this.Target);
			_extensions.Add(extension);
		}

		public IEnumerable<IExtension<TTarget>> GetRegisteredExtensions()
		{
			return _extensions;
		}

		public TTarget Target { get; private set; }
		object IExtensionManager.Target { get { return Target; } }

		public void RegisterExtension(IExtension extension)
		{
			// The cast throws InvalidCastException when the extension does not implement
			// IExtension<TTarget>.
			RegisterExtension((IExtension<TTarget>)extension);
		}

		IEnumerable<IExtension> IExtensionManager.GetRegisteredExtensions()
		{
			return GetRegisteredExtensions().Select(x => x);
		}
	}
}
