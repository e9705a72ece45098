/*
 * Stand-in for Windows.UI.Xaml element types of Uno on Android, not the platform: an image opens
 * the source it is given when that source can be read (a stream, a bitmap, or a file that exists)
 * and fails otherwise; a button holds its command; a toggle button its checked state; a date
 * picker raises DateChanged when its date changes. Nothing is drawn.
 */
using global::System;
using global::System.IO;
using global::System.Windows.Input;
using Android.Views;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Media
{
	public enum Stretch
	{
		None,
		Fill,
		Uniform,
		UniformToFill
	}
}

namespace Windows.UI.Xaml.Controls
{
	public class Image : FrameworkElement
	{
		private object _source;

		public event RoutedEventHandler ImageOpened;

		public event RoutedEventHandler ImageFailed;

		/// <summary>
		/// Setting a source opens it: ImageOpened when it can be read, ImageFailed otherwise.
		/// </summary>
		public object Source
		{
			get { return _source; }
			set
			{
				_source = value;
				if (value == null)
				{
					return;
				}
				var path = (value as Uri)?.IsFile == true ? ((Uri)value).LocalPath : value as string;
				var readable = value is Stream || value is global::Android.Graphics.Bitmap || value is global::Android.Graphics.Drawables.BitmapDrawable || (path != null && File.Exists(path));
				(readable ? ImageOpened : ImageFailed)?.Invoke(this, new RoutedEventArgs());
			}
		}
	}

	public class Border : FrameworkElement
	{
		public View Child
		{
			get { return ChildCount > 0 ? GetChildAt(0) : null; }
			set
			{
				while (ChildCount > 0)
				{
					RemoveView(GetChildAt(0));
				}
				if (value != null)
				{
					AddView(value);
				}
			}
		}
	}
}

namespace Windows.UI.Xaml.Controls
{
	public class ButtonBase : ContentControl
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), new PropertyMetadata(null));

		public ICommand Command
		{
			get { return (ICommand)this.GetValue(CommandProperty); }
			set { this.SetValue(CommandProperty, value); }
		}
	}

	public class ToggleButton : ButtonBase
	{
		public bool? IsChecked { get; set; } = false;
	}
}

namespace Windows.UI.Xaml.Controls
{
	public class DatePickerValueChangedEventArgs : EventArgs
	{
		internal DatePickerValueChangedEventArgs(DateTimeOffset oldDate, DateTimeOffset newDate)
		{
			OldDate = oldDate;
			NewDate = newDate;
		}

		public DateTimeOffset OldDate { get; }

		public DateTimeOffset NewDate { get; }
	}

	public class DatePicker : Control
	{
		private DateTimeOffset _date;

		public event EventHandler<DatePickerValueChangedEventArgs> DateChanged;

		public DateTimeOffset Date
		{
			get { return _date; }
			set
			{
				var old = _date;
				_date = value;
				if (old != value)
				{
					DateChanged?.Invoke(this, new DatePickerValueChangedEventArgs(old, value));
				}
			}
		}
	}
}
