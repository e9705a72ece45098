/*
 * Stand-in for the Windows.UI.Xaml controls, templates and input of Uno on Android, not the
 * platform: the minimal forms that the messaging views and the ads views use. A control applies
 * its template (builds its tree and calls OnApplyTemplate) when it joins the window or when asked;
 * a content presenter shows its content, through its content template when it has one.
 * TO MERGE: this file may duplicate types of the helpers that own the shared controls (Control,
 * ContentControl, ContentPresenter, DataTemplate, Border, Media), the text input (TextBox,
 * PasswordBox, Input) and the browser contract (Utilities.Tasks.Browser); keep one form of each.
 */
using global::System;
using global::System.Threading;
using global::System.Threading.Tasks;
using Android.Views;
using Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class TemplatePartAttribute : Attribute
	{
		public string Name { get; set; }

		public Type Type { get; set; }
	}

	/// <summary>
	/// Builds a new tree of views each time its content is loaded.
	/// </summary>
	public class DataTemplate
	{
		private readonly Func<View> _build;

		public DataTemplate(Func<View> build)
		{
			_build = build;
		}

		public View LoadContent() => _build();
	}
}

namespace Windows.UI.Xaml.Controls
{
	public class ControlTemplate : DataTemplate
	{
		public ControlTemplate(Func<View> build) : base(build)
		{
		}
	}

	public class Control : FrameworkElement
	{
		private View _templateRoot;

		public ControlTemplate Template { get; set; }

		/// <summary>
		/// Builds the tree of the template (replacing the previous one) and calls OnApplyTemplate.
		/// </summary>
		public bool ApplyTemplate()
		{
			if (_templateRoot != null)
			{
				RemoveView(_templateRoot);
			}
			_templateRoot = Template?.LoadContent();
			if (_templateRoot != null)
			{
				AddView(_templateRoot);
			}
			OnApplyTemplate();
			return _templateRoot != null;
		}

		protected virtual void OnApplyTemplate()
		{
		}

		protected internal override void OnAttachedToWindow()
		{
			if (_templateRoot == null && Template != null)
			{
				ApplyTemplate();
			}
			base.OnAttachedToWindow();
		}

		protected DependencyObject GetTemplateChild(string childName) => (_templateRoot as FrameworkElement)?.FindName(childName) as DependencyObject;
	}

	public class ContentControl : Control
	{
		public object Content { get; set; }
	}

	/// <summary>
	/// Shows its content: the tree of its content template with the content as data context, or the
	/// content itself when it is a view and there is no template.
	/// </summary>
	public class ContentPresenter : FrameworkElement
	{
		private object _content;
		private DataTemplate _contentTemplate;

		public object Content
		{
			get => _content;
			set { _content = value; Refresh(); }
		}

		public DataTemplate ContentTemplate
		{
			get => _contentTemplate;
			set { _contentTemplate = value; Refresh(); }
		}

		private void Refresh()
		{
			while (ChildCount > 0)
			{
				RemoveView(GetChildAt(0));
			}
			var view = _contentTemplate?.LoadContent() ?? _content as View;
			if (view == null)
			{
				return;
			}
			if (_contentTemplate != null && view is FrameworkElement element)
			{
				element.DataContext = _content;
			}
			AddView(view);
		}
	}

	public class Border : FrameworkElement
	{
	}

	public class ToggleButton : Control
	{
	}

	public class TextBox : Control
	{
		public InputScopeNameValue InputScope { get; set; }
	}

	public class PasswordBox : Control
	{
	}
}

namespace Windows.UI.Xaml.Input
{
	public class TappedRoutedEventArgs : RoutedEventArgs
	{
		public bool Handled { get; set; }
	}

	public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

	public enum InputScopeNameValue
	{
		Default,
		EmailSmtpAddress
	}
}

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

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	public enum DesiredViewSize
	{
		Default
	}

	public enum DesiredViewPosition
	{
		Default
	}

	public interface IBrowser
	{
		Task<bool> NavigateToAsync(CancellationToken ct, Uri uri, DesiredViewSize size, DesiredViewPosition position);
	}
}

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	/// <summary>
	/// Stand-in browser: opens nothing, records the addresses it was asked to open, and reports a
	/// navigation as done for an absolute address.
	/// </summary>
	public class StandInBrowser : IBrowser
	{
		public global::System.Collections.Concurrent.ConcurrentQueue<Uri> Opened { get; } = new global::System.Collections.Concurrent.ConcurrentQueue<Uri>();

		public Task<bool> NavigateToAsync(CancellationToken ct, Uri uri, DesiredViewSize size, DesiredViewPosition position)
		{
			ct.ThrowIfCancellationRequested();
			Opened.Enqueue(uri);
			return Task.FromResult(uri.IsAbsoluteUri);
		}
	}
}
