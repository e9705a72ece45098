namespace velneNex.Umbrella.Diagnostics
{
	/// <summary>
	/// What the diagnostics extensions apply to.
	/// </summary>
	public interface IDiagnosticsRuntime
	{
	}
}
