/*
 * Month calendar control. It shows a header row with previous and next arrows around the month
 * name, above a seven-column grid. Row 0 of the grid holds weekday initials, Monday first, and
 * each later row holds one round button per day with up to MaxDotForDay event dots under it. The
 * arrows step SelectedMonth and SelectedYear, rebuild DaysOfTheMonth and call LoadMonth, which
 * fades the grid out, rebuilds it and fades it back in. _loadingMonth stays true meanwhile, so
 * further arrow taps are ignored. Subclasses shape the calendar through virtual hooks for day
 * availability, dot count, dot colour, palettes and PrepareForReload.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Valsaria.Widgets.Core;
using System.Globalization;

namespace Valsaria.UI.Widgets
{
    public class CalendarView : ContentView, ICalendarView
    {
        /// <summary>
        /// A plain delegate property rather than an event. It is raised after each arrow tap once
        /// the month fields and DaysOfTheMonth are updated, but while the grid is still fading out
        /// and has not yet been rebuilt.
        /// </summary>
        public EventHandler CalendarPageChanged { get; set; }
        public event EventHandler DaySelected;

        /// <summary>
        /// IsDayAvailabe disables days earlier than this; the constructor always overwrites this
        /// default with its argument.
        /// </summary>
        public DateTime MinimumValidDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Upper bound that NumberOfDotsWhitLimit applies to whatever NumberOfDots returns.
        /// </summary>
        public virtual int MaxDotForDay { get; set; } = 3;

        /// <summary>
        /// Every day of the displayed month at midnight, in order. LoadMonth reads the first entry
        /// for the month label and lays out all entries in the grid.
        /// </summary>
        public List<DateTime> DaysOfTheMonth { get; set; }
        public Grid CalendarGrid { get; set; }
        public ColoredImageButton RightButton { get; set; }
        public ColoredImageButton LeftButton { get; set; }
        public Label MonthLabel { get; set; }

        /// <summary>
        /// Month (1 to 12) and year of the page shown; both stay zero until the constructor sets
        /// them.
        /// </summary>
        public int SelectedMonth { get; set; } = 0;
        public int SelectedYear { get; set; } = 0;

        public Dictionary<string, bool> _festivitaDic { get; set; }
        public Dictionary<string, bool> _aperturaDic { get; set; }

        /// <summary>
        /// True from the start of LoadMonth until the fade-in completes; the arrow handlers return
        /// early while it is set.
        /// </summary>
        bool _loadingMonth { get; set; } = false;

        public CalendarView(DateTime minimumValidDate)
        {
            MinimumValidDate = minimumValidDate;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            StackLayout _topContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10,0)
            };
            LeftButton = new ColoredImageButton
            {
                HorizontalOptions = LayoutOptions.Start,
                Image = "leftArrow.png",
                ImageColor = MainColors()[0],
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            LeftButton.Clicked += (sender, e) =>
            {
                if (_loadingMonth)
                {
                    return;
                }
                // Wraps across the year boundary: month 1 of year Y becomes month 12 of year Y-1.
                if (SelectedMonth == 1)
                {
                    SelectedMonth = 12;
                    SelectedYear -= 1;
                }
                else
                {
                    SelectedMonth -= 1;
                }
                DaysOfTheMonth = getAllDates(SelectedYear, SelectedMonth);
                LoadMonth();
                CalendarPageChanged?.Invoke(this,new EventArgs());
            };
            _topContainer.Children.Add(LeftButton);
            MonthLabel = new Label
            {
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _topContainer.Children.Add(MonthLabel);
            RightButton = new ColoredImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                Image = "rightArrow.png",
                ImageColor = MainColors()[0],
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            RightButton.Clicked += (sender, e) =>
            {
                if (_loadingMonth)
                {
                    return;
                }
                // Wraps forward: month 12 of year Y becomes month 1 of year Y+1.
                if (SelectedMonth == 12)
                {
                    SelectedMonth = 1;
                    SelectedYear += 1;
                }
                else
                {
                    SelectedMonth += 1;
                }
                DaysOfTheMonth = getAllDates(SelectedYear, SelectedMonth);
                LoadMonth();
                CalendarPageChanged?.Invoke(this, new EventArgs());
            };
            _topContainer.Children.Add(RightButton);

            StackLayout _contentStackLayout = new StackLayout { Spacing = 10 };
            _contentStackLayout.Children.Add(_topContainer);
            CalendarGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _contentStackLayout.Children.Add(CalendarGrid);
            // Without preset days the calendar opens on today's month; otherwise the month and
            // year come from the first preset day.
            if (DaysOfTheMonth == null || DaysOfTheMonth.Count == 0)
            {
                SelectedMonth = DateTime.Today.Month;
                SelectedYear = DateTime.Today.Year;
                DaysOfTheMonth = getAllDates(SelectedYear, SelectedMonth);
            }
            else
            {
                SelectedMonth = DaysOfTheMonth[0].Month;
                SelectedYear = DaysOfTheMonth[0].Year;
            }
            // The columns must exist before LoadMonth runs, because SetHeaderCalendar loops over
            // them.
            SetGridLayout(CalendarGrid);
            InitializeCalendar();
            // The first load skips the fade-out and builds the grid immediately.
            LoadMonth(true);
            Content = _contentStackLayout;
            MinimumHeightRequest = 220;
        }

        public virtual void PrepareForReload()
        {
        }

        /// <summary>
        /// Runs the PrepareForReload hook so a subclass can refresh its data, then rebuilds the
        /// current month immediately, without a fade-out.
        /// </summary>
        public void ReloadView()
        {
            PrepareForReload();
            LoadMonth(true);
        }

        /// <summary>
        /// Rebuilds the grid for DaysOfTheMonth. The rebuild is wrapped in an action that runs at
        /// once when firstload is true. Otherwise it runs as the completion of the fade-out, so the
        /// old days vanish before they are replaced.
        /// </summary>
        void LoadMonth(bool firstload = false)
        {
            _loadingMonth = true;
            Action act = new Action(async () =>
            {
                               // Removes header and day cells alike; SetHeaderCalendar re-adds the
                               // header right after.
                               CalendarGrid.Children.Clear();
                SetHeaderCalendar();
                MonthLabel.Text = DaysOfTheMonth[0].ToString("MMMM yyyy");
                // Row 0 is the weekday header, so days start at row 1.
                int row = 1;
                for (int i = 0; i < DaysOfTheMonth.Count; i++)
                {
                    DayOfWeek day = DaysOfTheMonth[i].DayOfWeek; int dayNum = (int)day;
                    // Maps DayOfWeek, where Sunday is 0, to a Monday-first column: Sunday goes to
                    // column 6, Monday to 0, and Wednesday (3) to 2.
                    if (dayNum == 0)
                    {
                        dayNum = 6;
                    }
                    else
                    {
                        dayNum -= 1;
                    }
                    GridButton _button = new GridButton(DaysOfTheMonth[i], MainColors(), TextColors());
                    _button.Text = DaysOfTheMonth[i].Day.ToString();
                    _button.VerticalOptions = LayoutOptions.Center;
                    _button.HorizontalOptions = LayoutOptions.Center;
                    // DaySelected is raised before the selection visuals change, so handlers still
                    // see the previously selected button as selected.
                    _button.Clicked += (sender, e) =>
                    {
                        // The earlier selection is cleared, so only this button stays selected.
                        if (DaySelected != null) { DaySelected(this, new CalendarEventArgs(((GridButton)sender).Date)); }
                        foreach (var child in CalendarGrid.Children)
                        {
                            // Header cells are StackLayouts too, but their first child is a Label,
                            // so the cast yields null and they are skipped.
                            var gridButton = (child as StackLayout)?.Children[0] as GridButton;
                            if (gridButton != null && gridButton.Selected)
                                gridButton.Selected = false;
                        }
                        ((GridButton)sender).Selected = true;
                    };
                    // Unavailable days are still shown but cannot be tapped.
                    _button.IsEnabled = IsDayAvailabe(DaysOfTheMonth[i]);

                    StackLayout dayContent = new StackLayout();
                    //Inizializzo i punti per indirare eventiu
                    //Il numero degli eventi può essere maggiore del previsto perché personalizzabile dal dev
                    FlexLayout _dots = new FlexLayout
                    {
                        AlignItems = FlexAlignItems.Start,
                        Wrap = FlexWrap.Wrap,
                        JustifyContent = FlexJustify.SpaceEvenly,
                        Margin = new Thickness(5, 0, 5, 0)
                    };
                    // For example, NumberOfDots returning 5 with the default cap of 3 draws three
                    // dots; zero or a negative count draws none.
                    int numberOfdots = NumberOfDotsWhitLimit(DaysOfTheMonth[i]);
                    for (int j1 = 0; j1 < numberOfdots; j1++)
                    {
                        StackLayout dot = new StackLayout
                        {
                            HeightRequest = 5,
                            WidthRequest = 5,
                            BackgroundColor = DotsColor(DaysOfTheMonth[i]),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (2)
                        };
                        _dots.Children.Add(dot);
                    }

                    dayContent.Children.Add(_button);
                    dayContent.Children.Add(_dots);
                    CalendarGrid.Children.Add(dayContent, dayNum, row);
                    // After the Sunday column the next day moves to a new row. A month starting on
                    // a Sunday puts day 1 alone in row 1 and day 2 in row 2.
                    if (dayNum == 6) { row += 1; }
                }
                // A short pause after the rebuild before the fade-in starts; the fade-in's
                // completion is what re-enables the arrows.
                await Task.Delay(50);
                FadeInView(() => { _loadingMonth = false; }, CalendarGrid, MonthLabel);
            });
            if (firstload)
            {
                act();
            }
            else
            {
                FadeOutView(act, CalendarGrid, MonthLabel);
            }
        }

        /// <summary>
        /// Animates each view's opacity from 0 to 1 during the last 90% of a 200 ms run at 16 ms
        /// steps, then calls onCompletion when the animation finishes.
        /// </summary>
        void FadeInView(Action onCompletion, params View[] views)
        {
            Animation animation = new Animation();
            foreach (var view in views)
            {
                Animation subanimation = new Animation(d => view.Opacity = d, 0, 1, Easing.Linear);
                animation.Add(0.1, 1, subanimation);
            }
            animation.Commit(this, "fadeInAnimation", 16, 200, null, (arg1, arg2) => onCompletion?.Invoke());
        }

        /// <summary>
        /// Mirror of FadeInView: opacity goes from 1 to 0 during the first 90% of 200 ms, then
        /// onCompletion runs, which LoadMonth uses to perform the rebuild.
        /// </summary>
        void FadeOutView(Action onCompletion, params View[] views)
        {
            Animation animation = new Animation();
            foreach (var view in views)
            {
                Animation subanimation = new Animation(d => view.Opacity = d, 1, 0, Easing.Linear);
                animation.Add(0, 0.9, subanimation);
            }
            animation.Commit(this, "fadeOutAnimation", 16, 200, null, (arg1, arg2) => onCompletion?.Invoke());
        }

        /// <summary>
        /// Disables a day that falls at or before one day earlier than MinimumValidDate. If
        /// MinimumValidDate is midnight of day D, then D-1 is disabled and D is enabled. If it is
        /// 10:00 on D, D-1 at midnight is still disabled and D at midnight is enabled.
        /// </summary>
        public virtual bool IsDayAvailabe(DateTime date)
        {
            var yesterday = MinimumValidDate.Subtract(new TimeSpan(24,0,0));
            if(date <= yesterday)
            {
                return false;
            }
            return true;
        }

        int NumberOfDotsWhitLimit(DateTime date)
        {
            int n = NumberOfDots(date);
            if (n > MaxDotForDay) { n = MaxDotForDay; }
            return n;
        }

        /// <summary>
        /// Hook for subclasses; the base class shows no dots.
        /// </summary>
        public virtual int NumberOfDots(DateTime date)
        {
            return 0;
        }

        /// <summary>
        /// Colour used for every dot of the given day; override it to vary the colour per day.
        /// </summary>
        public virtual Color DotsColor(DateTime date)
        {
            return Color.Red;
        }

        /// <summary>
        /// Fills row 0 with the upper-cased first letter of each current-culture abbreviated day
        /// name. The names array starts at Sunday, so it is rotated to put Monday first and Sunday
        /// last, matching the column mapping in LoadMonth. Each letter sits above a one-unit line
        /// drawn in MainColors()[0].
        /// </summary>
        void SetHeaderCalendar()
        {
            String[] nomiGiorni = DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
            string[] arraySettimanaCorretta = new string[7];
            for (int i = 0; i < nomiGiorni.Length; i++)
            {
                if (i == 0)
                {
                    arraySettimanaCorretta[arraySettimanaCorretta.Length - 1] = nomiGiorni[i];
                }
                else
                {
                    arraySettimanaCorretta[i - 1] = nomiGiorni[i];
                }
            }
            // Indexes the seven-entry array by column, so the grid must have no more than seven
            // columns.
            for (int j = 0; j < CalendarGrid.ColumnDefinitions.Count; j++)
            {
                char firstChar = arraySettimanaCorretta[j].ToUpper().ToCharArray()[0];
                Label _dayLabel = new Label
                {
                    Text = firstChar.ToString(),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = MainColors()[0]
                };
                StackLayout dayLayout = new StackLayout
                {
                    Spacing = 5,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(5, 0),
                    Children = { _dayLabel, new StackLayout
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = MainColors()[0]
                    } }
                };
                CalendarGrid.Children.Add(dayLayout, j, 0);
            }
        }

        /// <summary>
        /// Seven equal-width columns, one per weekday, and a single row definition.
        /// </summary>
        void SetGridLayout(Grid grid)
        {
            for (int i = 0; i < 7; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            grid.RowDefinitions.Add(new RowDefinition());
        }

        public void InitializeCalendar()
        {
        }

        /// <summary>
        /// Returns one entry per day at midnight, from day 1 to DaysInMonth; month 2 of a leap year
        /// yields 29 entries.
        /// </summary>
        static List<DateTime> getAllDates(int year, int month)
        {
            List<DateTime> _days = new List<DateTime>();
            for (int i = 1; i <= DateTime.DaysInMonth(year, month); i++)
            {
                _days.Add(new DateTime(year, month, i));
            }
            return _days;
        }

        /// <summary>
        /// Palette for subclasses to override. Index 0 colours the arrows, the header and selection
        /// borders, and index 1 fills today's button. A new list is built on each call.
        /// </summary>
        public virtual List<Color> MainColors()
        {
            List<Color> _mainColors = new List<Color>();
            _mainColors.Add(Color.FromHex("#040303"));
            _mainColors.Add(Color.FromHex("#2A2A2A"));
            _mainColors.Add(Color.FromHex("#929292"));
            _mainColors.Add(Color.FromHex("#C2C1C1"));
            return _mainColors;
        }

        /// <summary>
        /// Text palette passed to each GridButton, which uses index 1 for today's number.
        /// </summary>
        public virtual List<Color> TextColors()
        {
            List<Color> _textColors = new List<Color>();
            _textColors.Add(Color.FromHex("#FFFFFF"));
            _textColors.Add(Color.FromHex("#FFFFFF"));
            _textColors.Add(Color.FromHex("#FFFFFF"));
            _textColors.Add(Color.FromHex("#FFFFFF"));
            return _textColors;
        }
    }
}
