using Windows.UI.Xaml;

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	/// A helper object to encapsulate a datacontext value and its source.
	/// </summary>
	// Note: the bindable attribute is helpful for Xamarin.iOS's runtime optimizer; doesn't hurt anyting on other platforms.
	[Windows.UI.Xaml.Data.Bindable]
	public class DataContextValue : Windows.UI.Xaml.IDependencyObject
	{
		#region Data DependencyProperty

		public static readonly Windows.UI.Xaml.DependencyProperty DataProperty =
			Windows.UI.Xaml.DependencyProperty.Register("Data", typeof(object), typeof(DataContextValue), new Windows.UI.Xaml.PropertyMetadata(null));

		public object Data
		{
			get { return this.GetValue(DataProperty); }
			set { this.SetValue(DataProperty, value); }
		}
		#endregion

		#region Parent DependencyProperty

		public static readonly Windows.UI.Xaml.DependencyProperty ParentProperty =
			Windows.UI.Xaml.DependencyProperty.Register("Parent", typeof(object), typeof(DataContextValue), new Windows.UI.Xaml.PropertyMetadata(null));

		public object Parent
		{
			get { return this.GetValue(ParentProperty); }
			set { this.SetValue(ParentProperty, value); }
		}
		#endregion

		#region Error DependencyProperty

		public static readonly Windows.UI.Xaml.DependencyProperty ErrorProperty =
			Windows.UI.Xaml.DependencyProperty.Register("Error", typeof(object), typeof(DataContextValue), new Windows.UI.Xaml.PropertyMetadata(null));

		public object Error
		{
			get { return this.GetValue(ErrorProperty); }
			set { this.SetValue(ErrorProperty, value); }
		}
		#endregion

		#region Presenter DependencyProperty

		// Using a DependencyProperty as the backing store for Presenter.  This enables animation, styling, binding, etc...
		public static readonly Windows.UI.Xaml.DependencyProperty PresenterProperty =
			Windows.UI.Xaml.DependencyProperty.Register("Presenter", typeof(object), typeof(DataContextValue), new Windows.UI.Xaml.PropertyMetadata(null));

		public object Presenter
		{
			get { return this.GetValue(PresenterProperty); }
			set { this.SetValue(PresenterProperty, value); }
		}
		#endregion

		public override string ToString()
		{
			if (Data != null)
				return "AVP DataContext - " + Data.ToString();
			else
				return "AVP DataContext - NULL";
		}
	}
}
