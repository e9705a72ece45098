namespace velneNex.Umbrella.Services.Settings
{
	/// <summary>
	/// A pair with settable members, as SettingsService publishes its updates.
	/// </summary>
	internal class Tuple<TFirst, TSecond>
	{
		public TFirst T { get; set; }

		public TSecond U { get; set; }
	}
}
