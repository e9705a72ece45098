/*
 * Gives the extension manager that applies to the diagnostics runtime.
 */
namespace velneNex.Umbrella.Diagnostics
{
	public interface IDiagnosticsConfiguration
	{
		IExtensionManager<IDiagnosticsRuntime> Extensions { get; }
	}
}
