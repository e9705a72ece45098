/*
 * Describes a container of extensions for one target. The generic form redeclares Target and both
 * methods with typed versions, and ExtensionManager pairs these with explicit implementations of
 * the object-based ones.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Diagnostics;

namespace velneNex.Umbrella.Diagnostics
{
	public interface IExtensionManager
	{
        object Target { get; }
        void RegisterExtension(IExtension extension);
        IEnumerable<IExtension> GetRegisteredExtensions();
	}

	public interface IExtensionManager<TTarget>:IExtensionManager
	{
		TTarget Target { get; }
        
        void RegisterExtension(IExtension<TTarget> extension);
        IEnumerable<IExtension<TTarget>> GetRegisteredExtensions();
    }
}
