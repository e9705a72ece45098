/*
 * Stand-in for the Windows.UI.Xaml elements of Uno on Android, not the platform: an element is an
 * Android view group with a name and a data context; it is loaded when it joins the window (set as
 * the window's content, or added under an element that is there) and unloaded when it leaves.
 */
using global::System;
using Android.Views;

namespace Windows.UI.Xaml
{
	public enum Visibility
	{
		Visible,
		Collapsed
	}

	public class RoutedEventArgs : EventArgs
	{
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public interface IFrameworkElement
	{
		string Name { get; set; }

		object DataContext { get; set; }

		event RoutedEventHandler Loaded;

		event RoutedEventHandler Unloaded;

		IFrameworkElement FindName(string name);
	}

	public partial class FrameworkElement : ViewGroup, IFrameworkElement, DependencyObject, IDataContextProvider
	{
		public string Name { get; set; }

		public object DataContext
		{
			get { return _dataContext; }
			set
			{
				var changed = !Equals(_dataContext, value);
				_dataContext = value;
				if (changed)
				{
					ApplyBindings();
					OnDataContextChanged();
				}
			}
		}

		private object _dataContext;

		public event RoutedEventHandler Loaded;

		public event RoutedEventHandler Unloaded;

		public event global::Windows.UI.Xaml.Input.TappedEventHandler Tapped;

		/// <summary>
		/// Raises Tapped, as a tap on the element does.
		/// </summary>
		public void RaiseTapped(global::Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
		{
			Tapped?.Invoke(this, e);
		}

		protected internal override void OnAttachedToWindow()
		{
			OnLoaded();
			Loaded?.Invoke(this, new RoutedEventArgs());
		}

		protected internal override void OnDetachedFromWindow()
		{
			OnUnloaded();
			Unloaded?.Invoke(this, new RoutedEventArgs());
		}

		/// <summary>
		/// This element or the first element under it with that name.
		/// </summary>
		public IFrameworkElement FindName(string name)
		{
			if (Name == name)
			{
				return this;
			}
			for (var i = 0; i < ChildCount; i++)
			{
				var found = (GetChildAt(i) as FrameworkElement)?.FindName(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}

namespace Windows.UI.Xaml.Data
{
	/// <summary>
	/// Marks a class that views bind to.
	/// </summary>
	[global::System.AttributeUsage(global::System.AttributeTargets.Class)]
	public sealed class BindableAttribute : global::System.Attribute
	{
	}
}

namespace Windows.UI.Xaml
{
	/// <summary>
	/// Holds the window's root element in the attached tree.
	/// </summary>
	internal class UIElementHost
	{
		public UIElementHost(FrameworkElement element)
		{
			Element = element;
			global::Android.Views.ViewGroup.Attach(element);
		}

		public FrameworkElement Element { get; private set; }

		public void Detach()
		{
			global::Android.Views.ViewGroup.Detach(Element);
		}
	}
}
