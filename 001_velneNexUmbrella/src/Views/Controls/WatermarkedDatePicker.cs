/*
 * A DatePicker that switches between the PlaceholderVisible and PlaceholderInvisible visual
 * states, and starts in PlaceholderVisible once its template is applied. It listens to DateChanged
 * only while loaded, and on each change compares the picked date with PlaceholderDate in UTC to
 * choose the state.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace velneNex.Umbrella.Views.Controls
{
    public class WatermarkedDatePicker : DatePicker
    {
        /// <summary>
        /// Set the first time the date equals PlaceholderDate; once it is true, every later change
        /// goes to PlaceholderInvisible.
        /// </summary>
        bool _placeholderDisplayed;

        public DateTimeOffset PlaceholderDate
        {
            get { return (DateTimeOffset)GetValue(PlaceholderDateProperty); }
            set { SetValue(PlaceholderDateProperty, value); }
        }

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        /// <summary>
        /// The date treated as nothing picked. Both dates are compared in UTC, so the same instant
        /// written with different offsets still matches.
        /// </summary>
        public static readonly DependencyProperty PlaceholderDateProperty = DependencyProperty.Register(
            "PlaceholderDate",
            typeof(DateTimeOffset),
            typeof(WatermarkedDatePicker),
            new PropertyMetadata(default(DateTimeOffset)));

        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
            "PlaceholderText",
            typeof(string),
            typeof(WatermarkedDatePicker),
            new PropertyMetadata(string.Empty));

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Shows the placeholder without a transition before any date has been chosen.
            VisualStateManager.GoToState(this, "PlaceholderVisible", false);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Paired with the removal in OnUnloaded so that repeated load cycles do not attach the
            // handler twice.
            DateChanged += OnDateChanged;
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            DateChanged -= OnDateChanged;
        }

        void OnDateChanged(object sender, DatePickerValueChangedEventArgs args)
        {
            UpdatePlaceholderState();
        }

        void UpdatePlaceholderState()
        {
            if (!_placeholderDisplayed)
            {
                var date = Date.UtcDateTime;
                if (date.Equals(PlaceholderDate.UtcDateTime))
                {
                    VisualStateManager.GoToState(this, "PlaceholderVisible", true);
                    _placeholderDisplayed = true;
                    return;
                }
            }

            VisualStateManager.GoToState(this, "PlaceholderInvisible", true);
        }
    }
}
