/*
 * Date and time form fields that keep a typed value and expose it as text through Value. Reading
 * Value formats the typed value; writing it parses the text and falls back to null on failure.
 * Setting the typed value raises PropertyChanged for it and for Value, since Value is derived from
 * it.
 */
using System;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Models
{
    /// <summary>
    /// Date field. Value is SelectedDate written with ReturnDateFormat; setting it parses any text
    /// DateTime.Parse understands, and anything else clears the date.
    /// </summary>
    public class LorvaraDateObject : LorvaraObject, ILorvaraDateItem
    {
        public override FormListViewCellType cellType => FormListViewCellType.DatePickerCell;

        private DateTime? _selectedDate { get; set; }
        public DateTime? SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
                // Value is derived, so its listeners learn of the change too; both events fire
                // even when the date is the same.
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// A null bound lets DatePickerCell use its own default range.
        /// </summary>
        public DateTime? MinimumDate { get; set; }

        public DateTime? MaximumDate { get; set; }

        public string ReturnDateFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";

        public override string Value
        {
            // Null when no date is set.
            get { return SelectedDate?.ToString(ReturnDateFormat); }
            set
            {
                try
                {
                    // DateTime.Parse follows the current culture. Null or unparsable text throws,
                    // and the catch turns that into a cleared date.
                    SelectedDate = DateTime.Parse(value);
                }
                catch
                {
                    SelectedDate = null;
                }
            }
        }
    }

    /// <summary>
    /// Time field. Value is SelectedTime written with ReturnTimeFormat.
    /// </summary>
    public class LorvaraTimeObject : LorvaraObject, ILorvaraTimeItem
    {
        public override FormListViewCellType cellType => FormListViewCellType.TimePickerCell;

        private TimeSpan? _selectedTime { get; set; }
        public TimeSpan? SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                _selectedTime = value;
                OnPropertyChanged(nameof(SelectedTime));
                OnPropertyChanged(nameof(Value));
            }
        }

        public TimeSpan? MinimumTime { get; set; }

        public TimeSpan? MaximumTime { get; set; }

        /// <summary>
        /// Hours and minutes only, two digits each. A time of 9 hours 5 minutes reads "09:05"; days
        /// are dropped, so 1 day 2 hours reads "02:00".
        /// </summary>
        public string ReturnTimeFormat { get; set; } = @"hh\:mm";

        public override string Value
        {
            get { return SelectedTime?.ToString(ReturnTimeFormat); }
            set
            {
                try
                {
                    // TimeSpan.Parse reads "09:05" as 9 hours 5 minutes; anything it rejects, null
                    // included, clears the time.
                    SelectedTime = TimeSpan.Parse(value);
                }
                catch
                {
                    SelectedTime = null;
                }
            }
        }
    }
}
