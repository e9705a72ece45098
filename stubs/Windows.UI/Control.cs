/*
 * Stand-in for the Windows.UI.Xaml controls of Uno on Android, not the platform: a control is an
 * element whose template is applied once, when it first joins the window (or when ApplyTemplate is
 * called); its template parts are the named elements under it. Content controls and presenters show
 * their content as their child view, or the view that their template loads for it. Visual states
 * are recorded per control. Nothing is drawn.
 */
using global::System;
using global::System.Runtime.CompilerServices;
using Android.Views;

namespace Windows.UI.Xaml
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}

	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	/// <summary>
	/// A template which makes a new view each time its content is loaded.
	/// </summary>
	public class DataTemplate : DependencyObject
	{
		private readonly Func<View> _factory;

		public DataTemplate(Func<View> factory)
		{
			_factory = factory;
		}

		public View LoadContent() => _factory();
	}

	public class VisualStateManager
	{
		private static readonly ConditionalWeakTable<Controls.Control, string> _states = new ConditionalWeakTable<Controls.Control, string>();

		public static bool GoToState(Controls.Control control, string stateName, bool useTransitions)
		{
			_states.AddOrUpdate(control, stateName);
			return true;
		}

		/// <summary>
		/// The state that the control last went to, or null.
		/// </summary>
		public static string GetCurrentState(Controls.Control control) => _states.TryGetValue(control, out var state) ? state : null;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class TemplatePartAttribute : Attribute
	{
		public string Name { get; set; }

		public Type Type { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class TemplateVisualStateAttribute : Attribute
	{
		public string Name { get; set; }

		public string GroupName { get; set; }
	}
}

namespace Windows.UI.Xaml.Markup
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public string Name { get; set; }
	}
}

namespace Windows.UI.Xaml.Controls
{
	public class DataTemplateSelector
	{
		public DataTemplate SelectTemplate(object item) => SelectTemplateCore(item);

		protected virtual DataTemplate SelectTemplateCore(object item) => null;
	}

	public class Control : FrameworkElement
	{
		private bool _templateApplied;

		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

		public bool IsEnabled
		{
			get { return (bool)this.GetValue(IsEnabledProperty); }
			set { this.SetValue(IsEnabledProperty, value); }
		}

		public HorizontalAlignment HorizontalContentAlignment { get; set; }

		public ControlTemplate Template { get; set; }

		public VerticalAlignment VerticalContentAlignment { get; set; }

		/// <summary>
		/// Applies the template once: adds the tree of its template, if any, and calls OnApplyTemplate. True when it was applied now.
		/// </summary>
		public bool ApplyTemplate()
		{
			if (_templateApplied)
			{
				return false;
			}
			_templateApplied = true;
			var root = Template?.LoadContent();
			if (root != null)
			{
				AddView(root);
			}
			OnApplyTemplate();
			return true;
		}

		protected virtual void OnApplyTemplate()
		{
		}

		/// <summary>
		/// The named element of the template: the element under this control with that name.
		/// </summary>
		protected internal DependencyObject GetTemplateChild(string childName) => FindName(childName) as DependencyObject;

		protected internal override void OnAttachedToWindow()
		{
			ApplyTemplate();
			base.OnAttachedToWindow();
		}
	}

	/// <summary>
	/// Shows a content: the content itself when it is a view, else the view that the template (or the
	/// template selector) loads for it, with the content as its data context.
	/// </summary>
	internal static class ContentHost
	{
		public static void Show(ViewGroup owner, ref View shown, object content, DataTemplate template, DataTemplateSelector selector)
		{
			if (shown != null)
			{
				owner.RemoveView(shown);
				shown = null;
			}
			var view = content as View;
			if (view == null)
			{
				view = (template ?? selector?.SelectTemplate(content))?.LoadContent();
				if (view is FrameworkElement element && content != null)
				{
					element.DataContext = content;
				}
			}
			if (view != null)
			{
				view.Parent?.RemoveView(view);
				owner.AddView(view);
				shown = view;
			}
		}
	}

	public class ContentControl : Control
	{
		private View _shown;

		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl),
			new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));

		public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl),
			new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentTemplateChanged((DataTemplate)e.OldValue, (DataTemplate)e.NewValue)));

		public static readonly DependencyProperty ContentTemplateSelectorProperty = DependencyProperty.Register("ContentTemplateSelector", typeof(DataTemplateSelector), typeof(ContentControl),
			new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentTemplateSelectorChanged((DataTemplateSelector)e.OldValue, (DataTemplateSelector)e.NewValue)));

		public object Content
		{
			get { return this.GetValue(ContentProperty); }
			set { this.SetValue(ContentProperty, value); }
		}

		public DataTemplate ContentTemplate
		{
			get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
			set { this.SetValue(ContentTemplateProperty, value); }
		}

		public DataTemplateSelector ContentTemplateSelector
		{
			get { return (DataTemplateSelector)this.GetValue(ContentTemplateSelectorProperty); }
			set { this.SetValue(ContentTemplateSelectorProperty, value); }
		}

		protected virtual void OnContentChanged(object oldContent, object newContent) => Show();

		protected virtual void OnContentTemplateChanged(DataTemplate oldContentTemplate, DataTemplate newContentTemplate) => Show();

		protected virtual void OnContentTemplateSelectorChanged(DataTemplateSelector oldContentTemplateSelector, DataTemplateSelector newContentTemplateSelector) => Show();

		private void Show() => ContentHost.Show(this, ref _shown, Content, ContentTemplate, ContentTemplateSelector);
	}

	public class ContentPresenter : FrameworkElement
	{
		private View _shown;

		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter),
			new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Show()));

		public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter),
			new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Show()));

		public static readonly DependencyProperty ContentTemplateSelectorProperty = DependencyProperty.Register("ContentTemplateSelector", typeof(DataTemplateSelector), typeof(ContentPresenter),
			new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Show()));

		public object Content
		{
			get { return this.GetValue(ContentProperty); }
			set { this.SetValue(ContentProperty, value); }
		}

		public DataTemplate ContentTemplate
		{
			get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
			set { this.SetValue(ContentTemplateProperty, value); }
		}

		public DataTemplateSelector ContentTemplateSelector
		{
			get { return (DataTemplateSelector)this.GetValue(ContentTemplateSelectorProperty); }
			set { this.SetValue(ContentTemplateSelectorProperty, value); }
		}

		private void Show() => ContentHost.Show(this, ref _shown, Content, ContentTemplate, ContentTemplateSelector);
	}
}
