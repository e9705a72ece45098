/*
 * A view reference that can be covered; disposing the returned handle undoes it.
 */
namespace velneNex.Umbrella.Views.Services.ViewPresenters
{
	using System;
	using View = global::Android.Views.View;

	public interface IObfuscableViewReference<out TView> : IViewReference<TView>
		where TView : View
	{
		IDisposable Obfuscate();
	}
}
