/*
 * These tests check that the converters turn each input into the expected output, that the
 * Enter-command attached property runs its command on an Enter key-up, and that the page leak
 * tracker reports a destroyed page that is still referenced. The Convert helper calls each
 * converter through IValueConverter with a default target type. The Tracker stub lets the leak
 * test push destroyed activities itself instead of waiting for real lifecycle events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Views.Behaviors;
using velneNex.Umbrella.Views.Converters;
using velneNex.Umbrella.Views.Converters.Legacy;
using velneNex.Umbrella.Views.Diagnostics;
using Android.Views;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Xunit;

namespace velneNex.Umbrella.Tests.Views
{
	public class ConvertersAndBehaviorsTests
	{
		/// <summary>
		/// Passes typeof(object) when no target type is given, so most calls can leave it out; the
		/// culture goes through as a plain string.
		/// </summary>
		private static object Convert(IValueConverter converter, object value, Type targetType = null, object parameter = null, string culture = null)
		{
			return converter.Convert(value, targetType ?? typeof(object), parameter, culture);
		}

		[Fact]
		public void Converters_map_their_values()
		{
			var visibility = new FromNullableBoolToVisibilityConverter();
			Assert.Equal(Visibility.Visible, Convert(visibility, true));
			Assert.Equal(Visibility.Collapsed, Convert(visibility, null));
			// With VisibilityIfTrue set to Collapsed the mapping is inverted, so false now gives
			// Visible.
			visibility.VisibilityIfTrue = VisibilityIfTrue.Collapsed;
			Assert.Equal(Visibility.Visible, Convert(visibility, false));
			// ConvertBack follows the same inverted mapping: Visible goes back to false.
			Assert.Equal(false, ((IValueConverter)visibility).ConvertBack(Visibility.Visible, typeof(bool), null, null));

			var defaults = new FromNullableToDefaultValueConverter { ValueIfNotNull = "set" };
			// A null value gives the default of the requested target type, here 0 for int.
			Assert.Equal(0, Convert(defaults, null, typeof(int)));
			Assert.Equal("set", Convert(defaults, 5));

			// The parameter is a composite format string, and en-US supplies the comma separator:
			// 1234.5 with {0:N2} gives "1,234.50".
			Assert.Equal("1,234.50", Convert(new FromObjectToFormattedStringConverter(), 1234.5, parameter: "{0:N2}", culture: "en-US"));
			Assert.Equal("abc", Convert(new FromStringToCasedStringConverter { CasingType = CasingType.LowerCase }, "AbC"));
			// With no CasingType set, the converter is expected to upper-case.
			Assert.Equal("ABC", Convert(new FromStringToCasedStringConverter(), "AbC"));

			Assert.Equal(ViewStates.Visible, Convert(new AnyToVisibilityConverter(), new[] { 1 }));
			// The "inverse" parameter turns an empty array, which would otherwise count as
			// nothing, into Visible.
			Assert.Equal(ViewStates.Visible, Convert(new AnyToVisibilityConverter(), new int[0], parameter: "inverse"));
			var custom = new NullorBoolToCustomValueConverter { NullorFalseValue = "no", NotNullorTrueValue = "yes" };
			Assert.Equal("no", Convert(custom, null));
			// The string "true" counts as true, just like a bool.
			Assert.Equal("yes", Convert(custom, "true"));
			// The format "#,0.#" keeps at most one optional decimal, so 1234.5 gives "1,234.5".
			Assert.Equal("1,234.5", Convert(new StringFormatConverter(), 1234.5, parameter: "{0:#,0.#}", culture: "en-US"));
		}

		[Fact]
		public void Enter_in_a_text_box_runs_the_last_command_set_once()
		{
			var box = new TextBox();
			var ran = new List<string>();
			// The property is set twice, and only the second command may run, so replacing the
			// value must drop the first command's handler.
			box.SetValue(TextBoxEnterCommand.EnterCommandProperty, new DelegateCommand<object>(_ => ran.Add("first")));
			box.SetValue(TextBoxEnterCommand.EnterCommandProperty, new DelegateCommand<object>(_ => ran.Add("second")));

			// A key other than Enter must neither run the command nor mark the event handled.
			var other = new KeyRoutedEventArgs(VirtualKey.None);
			box.RaiseKeyUp(other);
			var enter = new KeyRoutedEventArgs(VirtualKey.Enter);
			box.RaiseKeyUp(enter);

			Assert.Equal(new[] { "second" }, ran);
			Assert.True(enter.Handled);
			Assert.False(other.Handled);
		}

		/// <summary>
		/// Only ObserveDestroyed is given a real source; the other members throw, so the test fails
		/// if the tracker code calls them.
		/// </summary>
		private class Tracker : global::Umbrella.Services.Android.Navigation.IActivityTracker
		{
			/// <summary>
			/// The Subject lets the test raise a destroyed activity whenever it chooses.
			/// </summary>
			public readonly Subject<Android.App.Activity> Destroyed = new Subject<Android.App.Activity>();

			public IObservable<Android.App.Activity> ObservePause() => throw new NotSupportedException();

			public IObservable<Android.App.Activity> ObserveResume() => throw new NotSupportedException();

			public IObservable<Android.App.Activity> ObserveDestroyed() => Destroyed;
		}

		[Fact]
		public void TrackUnloadedPagesLeaks_logs_a_destroyed_page_still_alive()
		{
			TestApp.Setup();
			var output = new StringWriter();
			var listener = new TextWriterTraceListener(output);
			// The trace listener captures everything written through Trace so the test can search
			// it for the leak message.
			Trace.Listeners.Add(listener);
			var tracker = new Tracker();
			var page = new Android.App.Activity();
			// The test expects exactly one DebuggerLogger and saves its level so the finally block
			// can restore it.
			var logger = LogManager.Repository.Loggers.OfType<DebuggerLogger>().Single();
			var level = logger.LogLevel;
			try
			{
				// The logger ends at Error level. RefreshLogLevel is called after the change here,
				// and again after it is restored in finally.
				logger.LogLevel = LogLevel.Debug;
				logger.LogLevel = LogLevel.Error;
				LogManager.RefreshLogLevel();
				// startDelay 0 and outputDelay 1 make the report come after one second, which
				// matches the "after 1 seconds" text asserted below.
				using (MemoryManagement.TrackUnloadedPagesLeaks(tracker, startDelay: 0, outputDelay: 1))
				{
					tracker.Destroyed.OnNext(page);
					// Polls at most 50 times with a 100 ms sleep each, about 5 seconds in all.
					// Flushing on each pass pushes buffered trace text into the writer.
					for (var i = 0; i < 50 && !output.ToString().Contains("MEMORY LEAK"); i++)
					{
						Thread.Sleep(100);
						listener.Flush();
					}
				}
			}
			finally
			{
				logger.LogLevel = level;
				LogManager.RefreshLogLevel();
				Trace.Listeners.Remove(listener);
			}
			// "page #0" is the first page the tracker has seen.
			Assert.Contains("page #0 - Android.App.Activity is still not collected after 1 seconds", output.ToString());
			// Keeps the page reachable up to this point, so it cannot be collected and the tracker
			// must report it.
			GC.KeepAlive(page);
		}
	}
}
