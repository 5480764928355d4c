using System;

using Xamarin.Forms;

#pragma warning disable 108

namespace Lorvara.Core
{
    /// <summary>
    /// A TimePicker that can hold no time. It shows PlaceHolder in silver until a time is picked.
    /// </summary>
    public class NullableTimePicker : TimePicker
    {
        private string _format;

        /// <summary>
        /// TwoWay, so a picked time flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create<NullableTimePicker, TimeSpan?>(p => p.NullableTime, default(TimeSpan?), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableTimePicker)bindable).UpdateTime());

        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set
            {
                SetValue(NullableTimeProperty, value);
                UpdateTime();
            }
        }

        /// <summary>
        /// The first time the value is empty, Format is saved and replaced with the quoted
        /// placeholder, so the text shows in place of a time. Format is restored only
        /// once that has happened.
        /// </summary>
        public void UpdateTime()
        {
            if (NullableTime.HasValue)
            {
                if (_format != null)
                {
                    Format = _format;
                }
                Time = NullableTime.Value;
                TextColor = Color.Black;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_format)) _format = Format;

                Format = "'" + this.PlaceHolder + "'";
                TextColor = Color.Silver;
            }
        }

        /// <summary>
        /// Bindings set NullableTimeProperty through SetValue and bypass the setter; the
        /// property-changed callback refreshes the display then. A value that stays null raises no
        /// change, so the placeholder is applied here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateTime();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Time")
            {
                // Setting Time to the value it already holds raises no change, so this does not
                // loop.
                NullableTime = Time;
            }
        }

        public string PlaceHolder { get; set; } = "Select...";
    }
}
