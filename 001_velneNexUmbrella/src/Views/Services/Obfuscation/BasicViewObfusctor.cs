namespace velneNex.Umbrella.Views.Services.Obfuscation
{
	using System.Threading;
	using System.Threading.Tasks;
	using Windows.UI.Xaml;
	using View = global::Android.Views.View;

	/// <summary>
	/// The default <see cref="IViewObfuscator"/>: an empty element which stands in the place of the view while it is obfuscated.
	/// </summary>
	public class BasicViewObfusctor : IViewObfuscator
	{
		public BasicViewObfusctor(View obfuscatedView)
		{
			ObfuscatedView = obfuscatedView;
			View = new FrameworkElement();
		}

		/// <summary>
		/// Gets the view which is obfuscated.
		/// </summary>
		public View ObfuscatedView { get; }

		public View View { get; }

		public async Task Update(CancellationToken ct, bool isObfuscated, bool useTransitions)
		{
		}
	}
}
