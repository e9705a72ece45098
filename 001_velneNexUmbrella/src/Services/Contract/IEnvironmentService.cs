namespace velneNex.Umbrella.Services.Contract
{
	/// <summary>
	/// What the application runs on.
	/// </summary>
	public interface IEnvironmentService
	{
		IAsyncValue<string> OsVersion { get; }

		IAsyncValue<Platform> ProcessorArchitecture { get; }
	}
}
