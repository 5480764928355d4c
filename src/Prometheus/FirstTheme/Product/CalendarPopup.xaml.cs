/*
 * Holds plain data classes for a booking record with two co-hosts and its HTTP response, plus a
 * month-grid date picker shown as a popup. CalendarPopup hosts a CalendarView, which wraps a
 * CalendarViewWD that draws one month of GridButtons and enables each day through IsDayAvailabe.
 * That check uses lookup dictionaries that InitializeCalendar builds from the holiday,
 * allowed-date, weekday and excluded-date lists. A tapped day raises DaySelected on
 * CalendarViewWD, CalendarView re-raises it, and the popup stores the date and enables its OK
 * button. OK raises OnResult and then OnDismiss, and the owner of the popup reacts to both.
 */
using System;
using System.Collections.Generic;
using Valsaria.UI.Pages;
using System.Globalization;
using Valsaria.Utils;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.EventsArgs;
using Valsaria.UI.Widgets;

using Xamarin.Forms;
using Valsaria.Resources;
using ImageButton = Valsaria.UI.Widgets.ImageButton;

namespace Prometheus.FirstTheme.Product
{
    /// <summary>
    /// Every scalar value is kept as a string; related records are nested as CoHost objects, CoHost
    /// lists, a ConsegnaChiavi and a list of periods.
    /// </summary>
    public class QuataRel
    {
        public string id { get; set; }
        public string id_cohost1 { get; set; }
        public string id_cohost2 { get; set; }
        public string progressivo { get; set; }
        public string id_cliente { get; set; }
        public string id_attivita { get; set; }
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
        public string data_servizio { get; set; }
        public string data_servizio_fine { get; set; }
        public string stato { get; set; }
        public string indirizzo { get; set; }
        public string cap { get; set; }
        public string comune { get; set; }
        public string sigla { get; set; }
        public string data { get; set; }
        public string accepted_cohost1 { get; set; }
        public string accepted_cohost2 { get; set; }
        public string prodotto { get; set; }
        public string id_prodotto { get; set; }
        public string nome_cohost1 { get; set; }
        public string cognome_cohost1 { get; set; }
        public string nome_cohost2 { get; set; }
        public string cognome_cohost2 { get; set; }
        public string tipo_quatarel { get; set; }
        public CoHost cohost1 { get; set; }
        public CoHost excohost1 { get; set; }
        public CoHost cohost2 { get; set; }
        public List<CoHost> history_cohost1 { get; set; }
        public List<CoHost> history_cohost2 { get; set; }
        public ConsegnaChiavi consegna_chiavi { get; set; }
        /// <summary>
        /// global:: starts the name lookup at the root namespace, so Prometheus here means the
        /// top-level namespace and not anything nested under Prometheus.FirstTheme.
        /// </summary>
        public List<global::Prometheus.Core.HttpResponses.Periodi> periodi { get; set; }
        public string can_voto { get; set; }
        public string can_voto_host { get; set; }
        public CoHost mio_voto_host { get; set; }
        public string backup { get; set; }
    }

    /// <summary>
    /// Shape shared by the cohost1, excohost1, cohost2 and mio_voto_host slots of QuataRel and by
    /// the items of both history lists; all values are strings.
    /// </summary>
    public class CoHost
    {
        public string id_prenotazioni_prodotti { get; set; }
        public string id_cliente { get; set; }
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
        public string accepted_cohost1 { get; set; }
        public string accepted_cohost2 { get; set; }
        public string attivo { get; set; }
        public string dal { get; set; }
        public string al { get; set; }
        public string deact_from { get; set; }
        public string problem_from { get; set; }
        public string switch_from { get; set; }
        public string voto { get; set; }
        public string voto_commento { get; set; }
        public string voto_data { get; set; }
        public string voto_host { get; set; }
        public string voto_host_commento { get; set; }
        public string voto_host_data { get; set; }
    }

    /// <summary>
    /// Groups four VotoQuatarel entries, one per slot named below.
    /// </summary>
    public class VotiQuatarel
    {
        public VotoQuatarel host_cohost1 { get; set; }
        public VotoQuatarel cohost1 { get; set; }
        public VotoQuatarel cohost2 { get; set; }
        public VotoQuatarel host_cohost2 { get; set; }
    }

    public class VotoQuatarel
    {
        public string voto { get; set; }
        public string voto_commento { get; set; }
        public string voto_tipo { get; set; }
        public string data { get; set; }
    }

    public class ConsegnaChiavi
    {
        public string consegna { get; set; }
        public string conferma_consegna { get; set; }
        public string riconsegna { get; set; }
        public string can_riconsegna { get; set; }
        public string conferma_riconsegna { get; set; }
    }

    public class SwitchHost
    {
        public string data { get; set; }
        public string nome_cohost1 { get; set; }
        public string cognome_cohost1 { get; set; }
        public string id_cohost1 { get; set; }
    }

    /// <summary>
    /// Adds the quatarel payload to the base HttpResponse so a single deserialized response carries
    /// the whole record.
    /// </summary>
    public class QuataRelHttpResponse: HttpResponse
    {
        public QuataRel quatarel { get; set; }
    }

    // Views
    public partial class CalendarPopup : ContentPage, IPopupForResult<DateTime>, IPopup
    {
        /// <summary>
        /// There is no setter and no initializer, so the value stays 0 for every instance.
        /// </summary>
        public int Priority { get; }

        public bool isBlocking { get; set; }

        /// <summary>
        /// Raised by Cancel and, through AwaitAndDismiss, after a result is delivered; the
        /// subscriber is expected to close the popup.
        /// </summary>
        public EventHandler OnDismiss { get; set; }
        public EventHandler<OnPopupResultEventArgs<DateTime>> OnResult { get; set; }
        /// <summary>
        /// Written only when a day is tapped; until then it keeps DateTime's default, which OK
        /// cannot return because that button starts disabled.
        /// </summary>
        public DateTime SelectedDate { get; set; }
        public string UUID { get; set; } = "";

        public bool SkipPopUpShowingRestrictions { get; set; }

        private CalendarView calendar { get; set; }

        /// <summary>
        /// Explicit interface implementation, so IPopup consumers get the page's content view
        /// without a public member on the page itself.
        /// </summary>
        View IPopup.Content
        {
            get { return base.Content; }
        }

        /// <summary>
        /// All calendar arguments are passed unchanged to CalendarView; minimumValidDate has no
        /// default and may be null, which turns off the lower bound.
        /// </summary>
        public CalendarPopup(IList<Festivita> festivita, List<DateTime> giorniAmmessi, List<string> ggSettimana, List<DateTime> giorniOut, DateTime? minimumValidDate, DateTime? dayselected= null, DateTime? maximumValidDate = null)
        {
            InitializeComponent();

            // OK stays disabled until the user taps a day, even when dayselected preselects one,
            // so OnResult never carries an unpicked date.
            okButton.IsEnabled = false;
            CancelButton.Text = Strings.Get("Cancel").ToUpper();
            okButton.Text = Strings.Get("JustSelect").ToUpper();

            calendar = new CalendarView(festivita, giorniAmmessi, ggSettimana, giorniOut, minimumValidDate, dayselected, maximumValidDate);
            // Places the calendar inside the element named Calendar that InitializeComponent
            // creates from the XAML.
            Calendar.Content = calendar;

            // The args are cast to CalendarEventArgs because CalendarViewWD raises its day clicks
            // with that type and CalendarView forwards the same args object.
            calendar.DaySelected += (object sender, EventArgs e) =>
                {
                    SelectedDate = ((CalendarEventArgs)e).DateSelected;
                    okButton.IsEnabled = true;
                };

            CancelButton.Clicked += (object sender, EventArgs args) =>
            {
                if (OnDismiss != null)
                    OnDismiss(this, new EventArgs());
            };

            // If nothing subscribes to OnResult, tapping OK neither reports a date nor dismisses
            // the popup.
            okButton.Clicked += (object sender, EventArgs args) =>
            {
                if (OnResult != null)
                {
                    OnResult(this, new OnPopupResultEventArgs<DateTime>
                    {
                        Result = SelectedDate
                    });

                    AwaitAndDismiss();
                }
            };

            // Only Android gets fixed 45-unit button heights; other platforms keep the XAML
            // sizing.
            if(Device.RuntimePlatform == Device.Android)
            {
                CancelButton.HeightRequest = 45;
                okButton.HeightRequest = 45;
            }
        }

        /// <summary>
        /// Raises OnDismiss synchronously right after OnResult; nothing is awaited despite the
        /// name.
        /// </summary>
        public void AwaitAndDismiss()
        {
            if (OnDismiss != null)
                OnDismiss(this, new EventArgs());
        }


        /// <summary>
        /// Returns false when no calendar exists, so every day counts as unavailable.
        /// </summary>
        public bool IsDayAvailabe(DateTime date)
        {
            if (calendar != null)
                return calendar.IsDayAvailabe(date);

            return false;
        }
    }

    /// <summary>
    /// Wrapper that exposes DaySelected and availability checks while the actual drawing is
    /// delegated to CalendarViewWD.
    /// </summary>
    public class CalendarView : ContentView
    {
        private CalendarViewWD calendarViewWD { get; set; }

        private ICalendarView _calendarRenderer { get; set; }
        public ICalendarView calendarRenderer
        {
            get { return this._calendarRenderer; }
            // Each assignment subscribes to the new renderer's DaySelected and re-raises it with
            // this view as sender but with the renderer's own args object.
            set
            {
                this._calendarRenderer = value;

                this._calendarRenderer.DaySelected += (object sender, EventArgs arg) =>
                {
                    if (this.DaySelected != null)
                            this.DaySelected(this, arg);
                };
            }
        }

        public CalendarView(IList<Festivita> festivita, List<DateTime> giorniAmmessi, List<string> ggSettimana, List<DateTime> giorniOut, DateTime? minimumValidDate, DateTime? dayselected= null, DateTime? maximumValidDate = null)
        {
            calendarViewWD = new CalendarViewWD(festivita, giorniAmmessi, ggSettimana, giorniOut, minimumValidDate, dayselected, maximumValidDate);
            // Assigning through the property, not the backing field, is what wires up the event
            // forwarding.
            this.calendarRenderer = calendarViewWD;
            this.Content = calendarViewWD;
        }

        public event EventHandler DaySelected;

        public bool IsDayAvailabe(DateTime date)
        {
            if(calendarViewWD != null)
                return calendarViewWD.IsDayAvailabe(date);

            return false;
        }

        /// <summary>
        /// Returns every day of the month at midnight, in order; for example, year 2024 and month 2
        /// give 29 dates, from Feb 1 to Feb 29.
        /// </summary>
        public static List<DateTime> getAllDates(int year, int month)
        {
            List<DateTime> rsVal = new List<DateTime>();
            for (int i = 1; i <= DateTime.DaysInMonth(year, month); i++)
            {
                rsVal.Add(new DateTime(year, month, i));
            }
            return rsVal;
        }
    }

    /// <summary>
    /// Builds the header, the month navigation and the day grid in code, and decides per day
    /// whether it can be chosen.
    /// </summary>
    public class CalendarViewWD : ContentView, ICalendarView
    {
        public event EventHandler DaySelected;
        public List<DateTime> DaysOfTheMonth { get; set; }
        public Grid CalendarGrid { get; set; }
        public ImageButton RightButton { get; set; }
        public ImageButton LeftButton { get; set; }
        public Label MonthLabel { get; set; }
        public int SelectedMonth { get; set; }
        public int SelectedYear { get; set; }
        public IList<Festivita> Festivita { get; set; }
        public IList<DateTime> GiorniAmmessi { get; set; }
        public IList<string> GGSettimana { get; set; }
        public IList<DateTime> GiorniOut { get; set; }
        /// <summary>
        /// The day drawn as highlighted; tapping a day replaces it.
        /// </summary>
        public DateTime GiornoSelected { get; set; } = DateTime.Today;
        /// <summary>
        /// Keys are "MM-dd" strings for holidays, DayOfWeek numbers as strings for weekdays, and
        /// "yyyy-M-d" strings for allowed and excluded dates; a null dictionary means that rule is
        /// not applied.
        /// </summary>
        public Dictionary<string, bool> _festivitaDic { get; set; }
        public Dictionary<string, bool> _ggSettimanaDic { get; set; }
        public Dictionary<string, bool> _giorniAmmessiDic { get; set; }
        public Dictionary<string, bool> _giorniOutDic { get; set; }
        public DateTime? MaximumValidDate { get; set; }
        /// <summary>
        /// The constructor always overwrites this initializer, so a null argument removes the lower
        /// bound.
        /// </summary>
        public DateTime? MinimumValidDate { get; set; } = DateTime.Today;

        public CalendarViewWD(IList<Festivita> festivita, IList<DateTime> giorniAmmessi, IList<string> ggSettimana, IList<DateTime> giorniOut, DateTime? minimumValidDate, DateTime? dayselected = null , DateTime? maximumValidDate = null)
        {
            Festivita = festivita;
            GiorniAmmessi = giorniAmmessi;
            GGSettimana = ggSettimana;
            GiorniOut = giorniOut;
            MinimumValidDate = minimumValidDate;
            MaximumValidDate = maximumValidDate;


            if (!dayselected.HasValue)
            {
                GiornoSelected = DateTime.Today;
            }
            else
            {
                GiornoSelected = dayselected.Value;
            }

            // Provisional values; the block after the grid is created resets them to the month of
            // GiornoSelected.
            SelectedMonth = DateTime.Today.Month;
            SelectedYear = DateTime.Today.Year;

            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            StackLayout MonthYearLayout = new StackLayout();
            MonthYearLayout.Orientation = StackOrientation.Horizontal;
            MonthYearLayout.Padding = new Thickness(10, 0);

            LeftButton = new ImageButton();
            LeftButton.HorizontalOptions = LayoutOptions.Start;
            LeftButton.Image = (FileImageSource)ImageSource.FromFile("leftArrow1.png");
            LeftButton.BackgroundColor = Color.Transparent;
            LeftButton.BorderColor = Color.Transparent;
            // Going back from January wraps to December of the previous year, then the day list
            // and grid are rebuilt.
            LeftButton.Clicked += (object sender, EventArgs e) =>
            {
                if (SelectedMonth != 1)
                    SelectedMonth--;
                else
                {
                    SelectedMonth = 12;
                    SelectedYear--;
                }
                DaysOfTheMonth = CalendarView.getAllDates(SelectedYear, SelectedMonth);
                LoadMonth();
            };
            MonthYearLayout.Children.Add(LeftButton);

            MonthLabel = new Label();
            MonthLabel.FontSize = 18;
            MonthLabel.VerticalTextAlignment = TextAlignment.Center;
            MonthLabel.HorizontalTextAlignment = TextAlignment.Center;
            MonthLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            MonthYearLayout.Children.Add(MonthLabel);

            RightButton = new ImageButton();
            RightButton.HorizontalOptions = LayoutOptions.End;
            RightButton.Image = (FileImageSource)ImageSource.FromFile("rightArrow1.png");
            RightButton.BackgroundColor = Color.Transparent;
            RightButton.BorderColor = Color.Transparent;
            // Going forward from December wraps to January of the next year.
            RightButton.Clicked += (object sender, EventArgs e) =>
            {
                if (SelectedMonth != 12)
                    SelectedMonth++;
                else
                {
                    SelectedMonth = 1;
                    SelectedYear++;
                }

                DaysOfTheMonth = CalendarView.getAllDates(SelectedYear, SelectedMonth);
                LoadMonth();
            };
            MonthYearLayout.Children.Add(RightButton);

            StackLayout mainStackLayout = new StackLayout();
            mainStackLayout.Spacing = 10;
            mainStackLayout.Children.Add(MonthYearLayout);

            CalendarGrid = new Grid();
            CalendarGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            CalendarGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            mainStackLayout.Children.Add(CalendarGrid);

            // Nothing has assigned DaysOfTheMonth yet at this point, so the first branch runs and
            // the calendar opens on the month of the preselected day, or of today when none was
            // given.
            if (DaysOfTheMonth == null || DaysOfTheMonth.Count == 0)
            {
                SelectedMonth = GiornoSelected.Month;
                SelectedYear = GiornoSelected.Year;
                DaysOfTheMonth = CalendarView.getAllDates(SelectedYear, SelectedMonth);
            }
            else
            {
                SelectedMonth = DaysOfTheMonth[0].Month;
                SelectedYear = DaysOfTheMonth[0].Year;
            }


            // SetGridLayout must run first because SetHeaderCalendar loops over the column
            // definitions it adds, and InitializeCalendar must run before LoadMonth because each
            // button's IsEnabled reads the dictionaries it builds.
            SetGridLayout(CalendarGrid);

            InitializeCalendar();

            LoadMonth();

            this.Content = mainStackLayout;
            this.MinimumHeightRequest = 220;
        }


        /// <summary>
        /// Rebuilds the whole grid for DaysOfTheMonth: weekday headers in row 0, then days from row
        /// 1 in Monday-first columns; it assumes DaysOfTheMonth holds at least one date.
        /// </summary>
        public void LoadMonth()
        {
            CalendarGrid.Children.Clear();

            SetHeaderCalendar();

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                this.CalendarGrid.ColumnSpacing = 0;
            }

            // Month and year are formatted with the current culture, taken from the first day of
            // the list.
            MonthLabel.Text = DaysOfTheMonth[0].ToString("MMMM yyyy");

            int fixedRow = 1;

            for (int i = 0; i < DaysOfTheMonth.Count; i++)
            {
                // Maps DayOfWeek, where Sunday is 0, onto Monday-first columns: Monday 1 becomes
                // column 0 and Sunday becomes column 6; for example, Friday 1 March 2024 (value 5)
                // goes to column 4 of row 1.
                int fixedValueDayOfWeek = (int)DaysOfTheMonth[i].DayOfWeek;
                if (fixedValueDayOfWeek == 0)
                    fixedValueDayOfWeek = 6;
                else
                    fixedValueDayOfWeek--;

                // The current GiornoSelected is passed so the button can style itself as the
                // highlighted day.
                GridButton button = new GridButton(DaysOfTheMonth[i], GiornoSelected);

                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    button.FontSize = 13;
                    button.HorizontalOptions = LayoutOptions.FillAndExpand;
                }

                button.Text = DaysOfTheMonth[i].Day.ToString();

                button.VerticalOptions = LayoutOptions.Center;
                button.HorizontalOptions = LayoutOptions.Center;


                // Raises DaySelected before updating state, then clears Selected on every
                // GridButton and sets it on the tapped one; each button keeps the GiornoSelected
                // it was built with until the month is reloaded.
                button.Clicked += (object sender, EventArgs e) =>
                {

                    if (this.DaySelected != null)
                    {
                        this.DaySelected(this, new CalendarEventArgs(((GridButton)sender).Date));
                    }

                    GiornoSelected = ((GridButton)sender).Date;


                    foreach (var child in CalendarGrid.Children)
                    {
                        var gridButton = child as GridButton;
                        if (gridButton != null && gridButton.Selected)
                            gridButton.Selected = false;
                    }

                    ((GridButton)sender).Selected = true;
                };

                // Unavailable days stay in the grid but cannot be tapped.
                button.IsEnabled = IsDayAvailabe(DaysOfTheMonth[i]);

                CalendarGrid.Children.Add(button, fixedValueDayOfWeek, fixedRow);

                // A new row starts after each Sunday; a 31-day month that starts on a Sunday
                // reaches row 6.
                if (fixedValueDayOfWeek == 6)
                    fixedRow = fixedRow + 1;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: bounds, excluded dates, holidays, allowed dates, then
        /// weekdays, and the first rule that matches decides the result.
        /// </summary>
        public bool IsDayAvailabe(DateTime date)
        {
            if(MinimumValidDate != null)
            {
                // One day before the minimum is the cut-off, and dates at or before it are
                // rejected; with a minimum of today at midnight, yesterday at midnight equals the
                // cut-off and fails while today passes.
                DateTime minimumDate = ((DateTime)MinimumValidDate).Subtract(new TimeSpan(24, 0, 0));
                if (date <= minimumDate)
                    return false;
            }

            if(MaximumValidDate != null)
            {
                // One day after the maximum is the cut-off, and dates at or after it are rejected;
                // with a maximum of 10 May at midnight, 10 May passes and 11 May fails.
                DateTime maximumDate = ((DateTime)MaximumValidDate).Add(new TimeSpan(24, 0, 0));
                if (date >= maximumDate)
                    return false;
            }

            // Unpadded key such as "2024-3-5", built to match the "yyyy-M-d" keys from
            // InitializeCalendar.
            string auxDictionaryKeyGiorniOut = date.Year.ToString() + "-" +
                    date.Month.ToString() + "-" + date.Day.ToString();

            if (_giorniOutDic != null && _giorniOutDic.ContainsKey(auxDictionaryKeyGiorniOut))
            {
                // Every excluded-date entry is stored as false, so a listed date is rejected
                // before holidays or allowed dates are looked at.
                return _giorniOutDic[auxDictionaryKeyGiorniOut];
            }

            var day = date.Day.ToString();
            var month = date.Month.ToString();
            if (date.Day < 10)
                day = "0" + date.Day.ToString();
            if (date.Month < 10)
                month = "0" + date.Month.ToString();

            // Zero-padded key such as "03-05", with no year, so a holiday applies every year and
            // matches only when Festivita.giorno uses exactly this form.
            string auxDictionaryKeyFestivita = month + "-" + day;
            if (_festivitaDic != null && _festivitaDic.ContainsKey(auxDictionaryKeyFestivita))
            {
                return _festivitaDic[auxDictionaryKeyFestivita];
            }

            var retVal = true;

            // When allowed dates were given, only the dates in that list can pass; any other date
            // returns false right away.
            if (_giorniAmmessiDic != null && _giorniAmmessiDic.ContainsKey(auxDictionaryKeyGiorniOut))
            {
                retVal = _giorniAmmessiDic[auxDictionaryKeyGiorniOut];
            }
            else if (_giorniAmmessiDic != null)
            {
                return false;
            }

            // The key is the raw DayOfWeek number, so GGSettimana entries must be "0" for Sunday
            // through "6" for Saturday to match.
            var auxDictionaryKeyGGSettimana = ((int)date.DayOfWeek).ToString();
            if (_ggSettimanaDic != null && _ggSettimanaDic.ContainsKey(auxDictionaryKeyGGSettimana))
            {
                return _ggSettimanaDic[auxDictionaryKeyGGSettimana];
            }
            else if (_ggSettimanaDic != null)
            {
                return false;
            }

            // Reached only when no weekday list applies, which means true unless an allowed-date
            // rule already decided.
            return retVal;
        }

        /// <summary>
        /// AbbreviatedDayNames starts on Sunday, so it is rotated to put Sunday last and match
        /// LoadMonth's Monday-first columns; in English the header reads M T W T F S S.
        /// </summary>
        public void SetHeaderCalendar()
        {
            string[] allDayNames = System.Globalization.DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;

            string[] dayNames = new string[7];
            for (int i = 0; i < allDayNames.Length; i++)
            {
                if (i == 0)
                    dayNames[dayNames.Length - 1] = allDayNames[i];
                else
                    dayNames[i - 1] = allDayNames[i];
            }


            for (int i = 0; i < CalendarGrid.ColumnDefinitions.Count; i++)
            {
                // Only the first letter of each uppercased name is shown, so different days can
                // share a letter, as both T's do in English.
                char letter = dayNames[i].ToUpper().ToCharArray()[0];
                var label = new Label() { Text = letter.ToString(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = Configs.MainColors[0] };

                // A one-unit-high bar under each weekday letter, drawn in the main color.
                StackLayout s = new StackLayout
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Configs.MainColors[0]
                };

                StackLayout weekdaylayout = new StackLayout()
                {
                    Spacing = 5,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(5, 0)
                };
                weekdaylayout.Children.Add(label);
                weekdaylayout.Children.Add(s);

                // The header fills row 0, which is why LoadMonth starts days at row 1.
                CalendarGrid.Children.Add(weekdaylayout, i, 0);
            }
        }

        /// <summary>
        /// Seven equal star columns for the days of the week and one star row; later rows are added
        /// as LoadMonth places buttons.
        /// </summary>
        public void SetGridLayout(Grid grid)
        {
            for (int i = 0; i < 7; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            }
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
        }

        /// <summary>
        /// Rebuilds every lookup from its source list; a null or empty list leaves that dictionary
        /// null, which IsDayAvailabe treats as no rule, and duplicate entries just overwrite the
        /// same key.
        /// </summary>
        public void InitializeCalendar()
        {

            _festivitaDic = null;
            if (Festivita != null && Festivita.Count > 0)
            {
                _festivitaDic = new Dictionary<string, bool>();

                for (int i = 0; i < Festivita.Count; i++)
                {
                    // The holiday string is used as the key exactly as received, with no parsing.
                    var dayMonth = Festivita[i].giorno;
                    _festivitaDic[dayMonth] = false;
                }
            }

            _ggSettimanaDic = null;
            if (GGSettimana != null && GGSettimana.Count > 0)
            {
                _ggSettimanaDic = new Dictionary<string, bool>();

                for (int i = 0; i < GGSettimana.Count; i++)
                {
                    var giorno = GGSettimana[i];
                    _ggSettimanaDic[giorno] = true;
                }
            }

            _giorniAmmessiDic = null;
            if (GiorniAmmessi != null && GiorniAmmessi.Count > 0)
            {
                _giorniAmmessiDic = new Dictionary<string, bool>();

                for (int i = 0; i < GiorniAmmessi.Count; i++)
                {
                    // The format matches the unpadded key that IsDayAvailabe builds from Year,
                    // Month and Day.
                    var giorno = GiorniAmmessi[i].ToString("yyyy-M-d");
                    _giorniAmmessiDic[giorno] = true;
                }
            }


            _giorniOutDic = null;
            if (GiorniOut != null && GiorniOut.Count > 0)
            {
                _giorniOutDic = new Dictionary<string, bool>();

                for (int i = 0; i < GiorniOut.Count; i++)
                {
                    var giorno = GiorniOut[i].ToString("yyyy-M-d");
                    _giorniOutDic[giorno] = false;
                }
            }
        }
    }

    /// <summary>
    /// A day cell that remembers its date and styles itself as the highlighted day and as the
    /// tapped day.
    /// </summary>
    public class GridButton : Xamarin.Forms.Button
    {
        public DateTime Date { get; set; }
        public DateTime GiornoSelected { get; set; }

        /// <summary>
        /// The highlight needs date and giorno to be exactly equal, time included, so a preselected
        /// date carrying a time of day is never highlighted; a null giorno never matches.
        /// </summary>
        public GridButton(DateTime date, DateTime? giorno)
        {
            this.Date = date;
            this.GiornoSelected = ((giorno.HasValue) ? giorno.Value : DateTime.Today);

            if (date == giorno)
            {
                this.BackgroundColor = Configs.MainColors[1];
                this.TextColor = Configs.TextColors[1];
                this.BorderColor = Color.Transparent;
                this.BorderWidth = 1;
            }
            else
            {

                this.BackgroundColor = Color.Transparent;
                this.BorderColor = Color.Transparent;
                this.BorderWidth = 1;
                if (Device.OS == TargetPlatform.Android)
                {
                    this.TextColor = Color.Black;
                }
            }
            this.Margin = 0;
        }

        private bool _Selected { get; set; }
        /// <summary>
        /// Setting this only restyles the button; the four cases combine selected or not with
        /// whether this is the highlighted day.
        /// </summary>
        public bool Selected
        {
            get { return this._Selected; }
            set
            {
                this._Selected = value;
                if (value)
                {
                    if (this.Date == this.GiornoSelected)
                    {
                        // Tapping the highlighted day dims its fill to half alpha and adds a
                        // border, so it still differs from the plain highlight.
                        this.BackgroundColor = Configs.MainColors[1].MultiplyAlpha(0.5);
                        this.BorderColor = Configs.MainColors[0];
                    }
                    else
                    {
                        this.BorderColor = Configs.MainColors[0];

                    }
                }
                else
                {
                    if (this.Date == this.GiornoSelected)
                    {
                        this.BackgroundColor = Configs.MainColors[1];
                        this.BorderColor = Color.Transparent;
                    }
                    else
                    {
                        this.BorderColor = Color.Transparent;
                    }
                }

            }
        }

        /// <summary>
        /// On Android, each Height change shrinks the longer side to the shorter one and sets the
        /// radius to half of it, which makes a round button; for example, width 40 and height 50
        /// give HeightRequest 40 and radius 20.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            var isAndroid = Device.OS == TargetPlatform.Android;

            if (propertyName == "Height" && isAndroid)
            {
                if (this.Height > this.Width)
                {
                    this.HeightRequest = this.Width;
                    this.BorderRadius = (int)(this.Width / 2);
                }
                else
                {
                    this.WidthRequest = this.Height;
                    this.BorderRadius = (int)(this.Height / 2);
                }
            }
        }
    }
}
