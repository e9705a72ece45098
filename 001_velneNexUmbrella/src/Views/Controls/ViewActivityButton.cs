/*
 * A templated button whose command and visual state both come from indexer bindings keyed by the
 * Activity string. Setting Activity rebinds Command and IsActivityVisible against the DataContext,
 * and changes in visibility switch the control between the Hidden and Visible states of
 * ActivityStates.
 */
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Views.Controls
{
	[TemplateVisualStateAttribute(GroupName = "ActivityStates", Name = "Hidden"), TemplateVisualStateAttribute(GroupName = "ActivityStates", Name = "Visible")]
	public class ViewActivityButton : ButtonBase
	{
		/// <summary>
		/// The callback runs only on a change, so the default false alone does not move the control
		/// into Hidden.
		/// </summary>
		public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsActivityVisible", typeof(bool), typeof(ViewActivityButton), new PropertyMetadata(false, OnIsVisibleChanged));

		public static readonly DependencyProperty ActivityProperty = DependencyProperty.Register("Activity", typeof(string), typeof(ViewActivityButton), new PropertyMetadata(null, OnActivityChanged));

		public bool IsActivityVisible
		{
			get
			{
				return (bool)base.GetValue(IsVisibleProperty);
			}
			// Private, so in practice the value arrives through the binding set in
			// OnActivityChanged.
			private set
			{
				base.SetValue(IsVisibleProperty, value);
			}
		}

		private static void OnIsVisibleChanged(object d, DependencyPropertyChangedEventArgs args)
		{
			ViewActivityButton obj = d as ViewActivityButton;
			string stateName = (bool)args.NewValue ? "Visible" : "Hidden";
			VisualStateManager.GoToState(obj, stateName, true);
		}

		public string Activity
		{
			get
			{
				return (string)base.GetValue(ActivityProperty);
			}
			set
			{
				base.SetValue(ActivityProperty, value);
			}
		}

		private static void OnActivityChanged(object d, DependencyPropertyChangedEventArgs args)
		{
			ViewActivityButton viewActivityButton = d as ViewActivityButton;
			string text = args.NewValue as string;
			// Neither binding sets a Source, so both resolve against the DataContext's string
			// indexer; Activity "X" yields the path "[" + ShowCommandPrefix + "X]".
			viewActivityButton.SetBinding(ButtonBase.CommandProperty, new Windows.UI.Xaml.Data.Binding
			{
				Path = new PropertyPath("[{0}{1}]".InvariantCultureFormat(ViewActivityPropertiesProvider.ShowCommandPrefix, text))
			});
			viewActivityButton.SetBinding(IsVisibleProperty, new Windows.UI.Xaml.Data.Binding
			{
				Path = new PropertyPath("[{0}{1}]".InvariantCultureFormat(ViewActivityPropertiesProvider.IsVisiblePrefix, text))
			});
		}
	}
}
