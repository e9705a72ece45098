/*
 * Stand-in for the Windows.UI.Xaml window and timer, not the platform: the window gives the main
 * dispatcher, and the timer ticks on the dispatcher's thread after each interval.
 */
using global::System;
using global::System.Threading;
using Windows.UI.Core;

namespace Windows.UI.Xaml
{
	public class Window
	{
		private static readonly Window _current = new Window();

		public static Window Current
		{
			get { return _current; }
		}

		private UIElementHost _content;

		public CoreDispatcher Dispatcher
		{
			get { return CoreDispatcher.Main; }
		}

		/// <summary>
		/// The root element: setting it attaches it to the window (it is loaded) and detaches the previous one.
		/// </summary>
		public FrameworkElement Content
		{
			get { return _content?.Element; }
			set
			{
				_content?.Detach();
				_content = value == null ? null : new UIElementHost(value);
			}
		}
	}

	public class DispatcherTimer
	{
		private readonly object _gate = new object();
		private Timer _timer;

		public event EventHandler<object> Tick;

		public TimeSpan Interval { get; set; }

		public bool IsEnabled
		{
			get { return _timer != null; }
		}

		public void Start()
		{
			lock (_gate)
			{
				_timer?.Dispose();
				_timer = new Timer(_ => CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Normal, OnTick), null, Interval, Interval);
			}
		}

		public void Stop()
		{
			lock (_gate)
			{
				_timer?.Dispose();
				_timer = null;
			}
		}

		private void OnTick()
		{
			if (IsEnabled)
			{
				Tick?.Invoke(this, null);
			}
		}
	}
}
