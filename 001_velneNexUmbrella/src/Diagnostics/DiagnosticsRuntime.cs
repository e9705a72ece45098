/*
 * Empty runtime object that diagnostics extensions are applied to.
 */
namespace velneNex.Umbrella.Diagnostics
{
	public class DiagnosticsRuntime : IDiagnosticsRuntime
	{
	}
}
