/*
 * Holds the extensions attached to one target object and applies each one to the target as it is
 * registered. It keeps them in registration order, and the non-generic interface members forward
 * to the typed ones.
 */
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Diagnostics;

namespace velneNex.Umbrella.Diagnostics
{
	public class ExtensionManager<TTarget>:IExtensionManager<TTarget>
	{

		IList<IExtension<TTarget>> _extensions = new List<IExtension<TTarget>>();

		public ExtensionManager(TTarget target)
		{
			Target = target;
		}

        public TTarget Target { get; private set; }

        object IExtensionManager.Target
        {
            get { return Target; }
        }

		public void RegisterExtension(IExtension<TTarget> extension)
		{
			// The extension is applied before it is added, so one whose ApplyTo throws is never
			// recorded. Duplicates are not filtered.
			extension.ApplyTo(this.Target);
			_extensions.Add(extension);
		}

        public void RegisterExtension(IExtension extension)
        {
            this.RegisterExtension((IExtension<TTarget>) extension);
        }

		public IEnumerable<IExtension<TTarget>> GetRegisteredExtensions()
		{
			return _extensions;
		}

        IEnumerable<IExtension> IExtensionManager.GetRegisteredExtensions()
        {
            return this.GetRegisteredExtensions().Select(x=>x);
        }
	}
}
