using System;

using Xamarin.Forms;

#pragma warning disable 108

namespace Lorvara.Core
{
    /// <summary>
    /// A DatePicker that can hold no date. It shows PlaceHolder in silver until a date is picked.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        private string _format;

        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create<NullableDatePicker, DateTime?>(p => p.NullableDate, default(DateTime?), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateDate());

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set
            {
                SetValue(NullableDateProperty, value);
                UpdateDate();
            }
        }

        /// <summary>
        /// Same scheme as NullableTimePicker.UpdateTime: an empty value swaps Format for the
        /// quoted placeholder, a set value restores it.
        /// </summary>
        public void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                if (_format != null)
                {
                    Format = _format;
                }
                Date = NullableDate.Value;
                TextColor = Color.Black;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_format)) _format = Format;

                Format = "'" + this.PlaceHolder + "'";
                TextColor = Color.Silver;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Date")
            {
                NullableDate = Date;
            }
        }

        public string PlaceHolder { get; set; } = "Select...";
    }
}
