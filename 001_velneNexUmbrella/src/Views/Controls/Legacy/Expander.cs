/*
 * Declares the bindable state of an expandable content control: whether it is open, a header with
 * its own template, and whether it closes on unload. All four are plain dependency properties with
 * no change callbacks, so any behavior tied to them must come from the control's template or
 * styles.
 */
namespace velneNex.Umbrella.Views.Controls.Legacy
{
	using Windows.Foundation;
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;

	public class Expander : ContentControl
	{
		public bool IsOpened
		{
			get { return (bool)GetValue(IsOpenedProperty); }
			set { SetValue(IsOpenedProperty, value); }
		}

		public object HeaderContent
		{
			get { return GetValue(HeaderContentProperty); }
			set { SetValue(HeaderContentProperty, value); }
		}

		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		public bool AutoCloseOnUnload
		{
			get { return (bool)GetValue(AutoCloseOnUnloadProperty); }
			set { SetValue(AutoCloseOnUnloadProperty, value); }
		}

		#region Dependency Properties

		/// <summary>
		/// Defaults to false, so the expander starts closed unless this is set.
		/// </summary>
		public static readonly DependencyProperty IsOpenedProperty =
			DependencyProperty.Register("IsOpened", typeof(bool), typeof(Expander),
			new PropertyMetadata(false));

		/// <summary>
		/// Holds any object, and HeaderTemplate controls how it is shown.
		/// </summary>
		public static readonly DependencyProperty HeaderContentProperty =
			DependencyProperty.Register("HeaderContent", typeof(object), typeof(Expander),
			new PropertyMetadata(null));

		public static readonly DependencyProperty HeaderTemplateProperty =
			DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Expander),
			new PropertyMetadata(null));

		public static readonly DependencyProperty AutoCloseOnUnloadProperty =
			DependencyProperty.Register("AutoCloseOnUnload", typeof(bool), typeof(Expander),
			new PropertyMetadata(false));

		#endregion
	}
}
