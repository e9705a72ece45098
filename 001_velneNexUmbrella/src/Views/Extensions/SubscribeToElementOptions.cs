/*
 * Byte-backed flags that control how an observable subscription follows an element's loaded state.
 */
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Views.Extensions
{
	using System;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Threading.Tasks;
	using Windows.Foundation;
	using Windows.UI;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;
	using Windows.UI.Xaml.Data;
	using Windows.UI.Xaml.Media;
	using DP = Windows.UI.Xaml.DependencyProperty;

	[Flags]
	public enum SubscribeToElementOptions : byte
	{
		None = 0x00,

		/// <summary>
		/// Equals StartLoaded combined with ResubscribeOnLoadEvenIfCompleted, that is 0x03; None
		/// stays 0, so a check for any flag can compare against it.
		/// </summary>
		Default = StartLoaded | ResubscribeOnLoadEvenIfCompleted,

		StartLoaded = 0x01,
		ResubscribeOnLoadEvenIfCompleted = 0x02,

		/// <summary>
		/// For details, see https://www.codeproject.com/Articles/1070524/Detecting-that-a-UIElement-has-been-Loaded-in-a-Un.
		/// </summary>
		DetectIsLoaded = 0x04,
	}
}
