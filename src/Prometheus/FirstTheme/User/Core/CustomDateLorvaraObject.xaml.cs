/*
 * Date picker field for a dynamic form. Tapping the view opens a calendar popup, and the chosen
 * date is shown in a label and mirrored as a formatted string into the parent form field. Value is
 * the string side: reading it formats SelectedDate with ReturnDateFormat, and writing it parses
 * the text and pushes the result to the parent. HandleDateChange keeps the label in step, showing
 * the date in TextFieldDateFormat, or the silver placeholder when no date is set. IsValueValid
 * only checks that a date is present and recolors the title to match.
 */
using System;

using Prometheus.FirstTheme.Product;
using Prometheus.Navigation;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Valsaria.UI.Pages;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class CustomDateLorvaraObject : ContentView, ILorvaraValidableView
    {
        /// <summary>
        /// This parent form field receives every date change, so it must be non-null whenever Value
        /// is assigned.
        /// </summary>
        LorvaraCustomViewObject _parentView { get; set; }
        public DateTime? SelectedDate { get; set; }

        public DateTime? MinimumDate { get; set; }

        private string _placeHolder { get; set; } = "Select...";
        /// <summary>
        /// Setting the placeholder refreshes the label at once, so the new text shows while no date
        /// is picked.
        /// </summary>
        public string PlaceHolder { get => _placeHolder; set { _placeHolder = value; HandleDateChange(); } }

        public string ReturnDateFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";
        public string TextFieldDateFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";

        public CalendarPopup CalendarStart { get; set; }

        public CustomDateLorvaraObject(LorvaraCustomViewObject parentView)
        {
            InitializeComponent();
            _parentView = parentView;
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += OpenCalendar;
            MainView.GestureRecognizers.Add(tgr);

            // The popup is built only here, so a MinimumDate set after construction does not reach
            // it.
            ReloadCalendars();
            HandleDateChange();
        }

        public bool IsValueValid()
        {
            if (!string.IsNullOrWhiteSpace(this.Value))
            {
                title.TextColor = Color.Gray;
                return true;
            }
            else
            {
                title.TextColor = Color.Maroon;
                return false;
            }
        }

        private void OpenCalendar(object sender, EventArgs args)
        {
            if (CalendarStart != null)
            {
                ControllerPage.ShowPopup(CalendarStart);
            }
        }

        void HandleDateChange()
        {
            if (!string.IsNullOrWhiteSpace(this.Value))
            {
                ValueLabel.TextColor = Color.Black;
                ValueLabel.Text = this.TextFieldValue;
            }
            else
            {
                ValueLabel.TextColor = Color.Silver;
                ValueLabel.Text = this.PlaceHolder;
            }
        }

        public string Value
        {
            get
            {
                try
                {
                    return SelectedDate?.ToString(ReturnDateFormat);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    // Null or unparsable input throws and lands in the catch, which clears both
                    // the date and the parent's value.
                    SelectedDate = DateTime.Parse(value);
                    _parentView.Value = SelectedDate?.ToString(ReturnDateFormat);
                }
                catch
                {
                    SelectedDate = null;
                    _parentView.Value = null;
                }
                HandleDateChange();
            }
        }

        public string TextFieldValue
        {
            get
            {
                try
                {
                    return SelectedDate?.ToString(TextFieldDateFormat);
                }
                catch
                {
                    return null;
                }
            }
        }

        void ReloadCalendars()
        {
            CalendarStart = new CalendarPopup(null, null, null, null, MinimumDate);
            CalendarStart.OnResult += (s, a) =>
            {
                SelectedDate = a.Result;
                HandleDateChange();
                IsValueValid();
                // The parent's required-field marker is changed only when the field is necessary
                // and the marker's state disagrees with its validity.
                if (_parentView != null)
                {
                    if (_parentView.IsNecessary && _parentView.ShowNecessaryLabel != !_parentView.IsValid)
                        _parentView.ShowNecessaryLabel = !_parentView.IsValid;
                    _parentView.Value = this.Value;
                }
            };
            if (SelectedDate.HasValue)
            {
                if (!CalendarStart.IsDayAvailabe((DateTime)SelectedDate))
                {
                    SelectedDate = null;
                }
            }
        }
    }
}
