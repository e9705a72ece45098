namespace velneNex.Umbrella.Views.UI.Xaml.Controls.Legacy
{
	using Windows.UI.Xaml;
	using Windows.UI.Xaml.Controls;

	// This is a very basic implementation of the expanders.
	// It doesn't support expanding a panel by itself, 
	// it's the responsibility of the parent control to trigger this expander
	// by setting the IsExpanded property.
	public class ExpanderContent : ContentControl
	{
		private bool _isExpanded;

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				var oldValue = _isExpanded;
				_isExpanded = value;
				RaisePropertyChanged(nameof(IsExpanded));
				Toggle(oldValue, _isExpanded);
			}
		}

		private void Toggle(bool previousValue, bool newValue)
		{
			if (newValue)
			{
				Open();
			}
			else
			{
				Close();
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			if (!IsExpanded)
				SetMeasuredDimension(0, 0);
		}

		private void Close()
		{
			RequestLayout();
		}

		private void Open()
		{
			RequestLayout();
		}

	}
}
