/*
 * Diagnostics configuration whose extension manager is built around a new DiagnosticsRuntime, the
 * object that registered extensions are applied to.
 */
namespace velneNex.Umbrella.Diagnostics
{
	using velneNex.Umbrella.Extensibility;

	public class DiagnosticsConfiguration : IDiagnosticsConfiguration
	{
		public DiagnosticsConfiguration()
		{
			this.Extensions = new ExtensionManager<IDiagnosticsRuntime>(new DiagnosticsRuntime());
		}

		public IExtensionManager<IDiagnosticsRuntime> Extensions { get; private set; }
	}
}
