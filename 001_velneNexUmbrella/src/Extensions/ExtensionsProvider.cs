namespace velneNex.Umbrella.Extensions
{
	/// <summary>
	/// Gives the one instance of each extensions interface, made from its default implementation on first use.
	/// </summary>
	public static class ExtensionsProvider
	{
		public static TInterface Get<TInterface, TDefault>()
			where TDefault : TInterface, new()
		{
			return Instance<TInterface, TDefault>.Value;
		}

		private static class Instance<TInterface, TDefault>
			where TDefault : TInterface, new()
		{
			public static readonly TInterface Value = new TDefault();
		}
	}
}
