/*
 * Defines popup pages that are built from their XAML layouts and a list of buttons passed in by
 * the caller: a product promo, a quantity entry, a date request for availability or switch, a
 * rating with an optional comment, and an agree/decline dialog. The first four follow one
 * construction pattern. They load the layout, make the page background transparent, replace a null
 * button list with an empty one, and fill in the texts and an optional image. Then each button
 * gets a height of 40 and is appended to buttonView in list order. Entered values are read live
 * from the controls through properties. The agree/decline dialog turns its two buttons into a
 * boolean result, followed by a dismiss callback.
 */
using System;
using System.Collections.Generic;
using Prometheus.FirstTheme.Product;
using Prometheus.UI.Forms;
using Prometheus.UI.Widgets;
using Xamarin.Forms;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.Popups
{
    public partial class PromoPopup : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public IList<Button> Buttons { get; set; }

        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";

        /// <summary>
        /// titolo is used twice: it is stored in Titolo and shown as the product name, while testo
        /// becomes the body text.
        /// </summary>
        public PromoPopup(IList<Button> buttons, string titolo, string testo, string immagine)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {

            }
            Content.BackgroundColor = Color.Transparent;
            Buttons = buttons ?? new List<Button>();
            Titolo = titolo;
            try
            {
                // The image is set only for a non-blank string, and any exception while assigning
                // it is swallowed, so a value the image cannot take does not stop construction.
                if (!string.IsNullOrWhiteSpace(immagine))
                    image.Source = immagine;
            }
            catch (Exception e)
            {
            }
            testoprodotto.Text = testo;
            nomeprodotto.Text = titolo;
            // The caller's Button objects are added directly, not copied, and keep their list
            // order; an empty or null list leaves buttonView without buttons.
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;
                buttonView.Children.Add(Buttons[i]);
            }
        }

        public EventHandler OnDismiss { get; set; }

        public bool SkipPopUpShowingRestrictions { get; set; }

    }

    public partial class QtaPopUp : ContentPage, IPopup
    {
        public int Priority { get; set; }
        /// <summary>
        /// Returns and sets the entry's raw text with no parsing or range check, so callers must
        /// convert and validate the quantity themselves.
        /// </summary>
        public string Quantita
        {
            get { return QtaEntry.Text; }
            set { QtaEntry.Text = value; }
        }
        public bool isBlocking { get; set; }
        public IList<Button> Buttons { get; set; }

        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";

        public QtaPopUp(IList<Button> buttons, string dicitura, string immagine)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
            }
            Content.BackgroundColor = Color.Transparent;
            Buttons = buttons ?? new List<Button>();
            Titolo = dicitura;
            try
            {
                if (!string.IsNullOrWhiteSpace(immagine))
                    image.Source = immagine;
            }
            catch (Exception e)
            {
            }
            // The label gets the caption plus a colon (for example "Pezzi" becomes "Pezzi:"),
            // while the placeholder shows the caption unchanged.
            this.QtaLabel.Text = dicitura + ":";
            this.QtaEntry.Placeholder = dicitura;
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;
                buttonView.Children.Add(Buttons[i]);
            }
        }

        public EventHandler OnDismiss { get; set; }

        public bool SkipPopUpShowingRestrictions { get; set; }

    }

    public partial class QuatarelDeact : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public IList<Button> Buttons { get; set; }

        DateTime? _selectedStartingDate { get; set; }
        public DateTime? SelectedStartingDate
        {
            get { return this._selectedStartingDate; }
            // With a date and an existing picker, the setter pushes the date into the picker,
            // formats it, and then rebuilds the calendar. With null, it only clears the picker.
            // Before the picker exists, only the field changes.
            set
            {
                this._selectedStartingDate = value;
                if (StartingDate != null && _selectedStartingDate != null)
                {
                    StartingDate.SelectedDate = _selectedStartingDate;
                    // The format gives a two-digit day, the full month name in the current culture
                    // and a four-digit year.
                    StartingDate.Value = _selectedStartingDate.Value.ToString("dd MMMM yyyy");;
                    ReloadCalendars();
                }
                else if (StartingDate != null)
                {
                    StartingDate.SelectedDate = null;
                    StartingDate.Value = null;
                }
            }
        }
        XFTaggedCalendarPicker StartingDate { get; set; }
        public CalendarPopup CalendarStart { get; set; }

        public string UUID { get; set; } = "";

        /// <summary>
        /// is_switch only chooses which title and description are shown; the date field and button
        /// handling are the same in both cases.
        /// </summary>
        public QuatarelDeact(IList<Button> buttons, bool is_switch = false)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
            }
            Content.BackgroundColor = Color.Transparent;
            Buttons = buttons ?? new List<Button>();
            if (is_switch)
            {
                testoprodotto.Text = "Comunicaci la data a partire dalla quale vuoi effettuare lo Switch";
                nomeprodotto.Text = "Switch COHOST BACKUP <-> COHOST PRIMARIO";
            }
            else
            {
                testoprodotto.Text = "Comunicaci tempestivamente eventuali tuoi problemi di reperibilità. Comunicaci la data a partire dalla quale non potrai più garantire la tua disponibilità";
                nomeprodotto.Text = "Problemi di Disponibilità?";
            }
            // Clearing the container first means the picker added below is its only field.
            FormFieldsView.Children.Clear();

            // The picker is still null here and no date is selected, so this call only builds the
            // calendar and hooks its result handler.
            ReloadCalendars();


            this.StartingDate = new XFTaggedCalendarPicker()
            {
                Tag = "data_deact",
                Title = "Data:",
                IsRequired = true,
            };
            // The handler reads CalendarStart when it is tapped, so a calendar rebuilt after a
            // pick is the one that opens.
            this.StartingDate.ShowCalendar += (object sender, EventArgs args) =>
            {
                ShowCalendarStart();
            };
            this.StartingDate.IsEnabled = true;
            FormFieldsView.Children.Add(this.StartingDate);


            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;
                buttonView.Children.Add(Buttons[i]);
            }
        }

        void ReloadCalendars()
        {
            // Each call builds a new calendar that shows the current selection as its selected
            // day. The result handler goes back through SelectedStartingDate, so every pick
            // rebuilds the calendar again.
            this.CalendarStart = new CalendarPopup(null, null, null, null, minimumValidDate: DateTime.Today, dayselected: SelectedStartingDate);
            this.CalendarStart.OnResult += (object s, OnPopupResultEventArgs<DateTime> a) =>
            {
                DateTime newVal = a.Result;

                this.SelectedStartingDate = newVal;
            };

            // If the rebuilt calendar reports the kept date as unavailable, the selection is
            // dropped. Setting null only clears the picker and does not call ReloadCalendars
            // again, so this cannot loop.
            if (SelectedStartingDate != null)
            {
                if (!CalendarStart.IsDayAvailabe(SelectedStartingDate.Value))
                {
                    this.SelectedStartingDate = null;
                }
            }
        }

        void ShowCalendarStart()
        {
            // Guards against the property having been set to null from outside, since
            // CalendarStart is publicly settable.
            if (this.CalendarStart != null)
                global::Prometheus.Navigation.ControllerPage.ShowPopup(this.CalendarStart);
        }

        public EventHandler OnDismiss { get; set; }

        public bool SkipPopUpShowingRestrictions { get; set; }

    }

    public partial class QuatarelVoto : ContentPage, IPopup
    {


        public int Priority { get; set; }
        /// <summary>
        /// Raw entry text; the placeholder suggests a range, but nothing in this class enforces it.
        /// </summary>
        public string Voto
        {
            get { return VotoEntry.Text; }
            set { VotoEntry.Text = value; }
        }
        public string Commento
        {
            get { return CommentoEntry.Text; }
            set { CommentoEntry.Text = value; }
        }
        public string Username { get; set; }
        public string IdUsername { get; set; }
        public bool isBlocking { get; set; }
        public IList<Button> Buttons { get; set; }

        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";

        public QuatarelVoto(IList<Button> buttons, string titolo, string testo, string immagine)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
            }
            Content.BackgroundColor = Color.Transparent;
            Buttons = buttons ?? new List<Button>();
            Titolo = titolo;
            try
            {
                if (!string.IsNullOrWhiteSpace(immagine))
                    image.Source = immagine;
            }
            catch (Exception e)
            {
            }
            testoprodotto.Text = testo;
            nomeprodotto.Text = titolo;
            this.VotoLabel.Text = "Voto :";
            this.VotoEntry.Placeholder ="da 5 a 10";
            this.CommentoLabel.Text = "Commento :";
            this.CommentoEntry.Placeholder = "";
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;
                buttonView.Children.Add(Buttons[i]);
            }
        }

        /// <summary>
        /// Shows the comment field only for whole numbers up to 7. For example "6" or "-3" show it,
        /// while "8", an empty string or "7.5" (which fails TryParse) hide it. Hiding does not
        /// clear CommentoEntry, so Commento can still return text typed earlier.
        /// </summary>
        private void VotoChanged(object sender, EventArgs e)
        {
            Entry entry = (Entry)sender;
            string newText = entry.Text;

            if (int.TryParse(newText, out int number))
            {
                if (number <= 7)
                {
                    CommentoLabel.IsVisible = true;
                    CommentoEntry.IsVisible = true;
                }
                else
                {
                    CommentoLabel.IsVisible = false;
                    CommentoEntry.IsVisible = false;

                }
            }
            else
            {
                CommentoLabel.IsVisible = false;
                CommentoEntry.IsVisible = false;
            }
        }
        public EventHandler OnDismiss { get; set; }

        public bool SkipPopUpShowingRestrictions { get; set; }

    }

    public partial class AgreeDeclinePopup : FormPopup, IPopupForResult<bool>
    {
        string _title;

        public bool isBlocking { get; set; }
        public string Title
        {
            get { return _title; }
            // A null or whitespace title hides the label entirely instead of leaving an empty gap.
            set
            {
                _title = value;
                this.TitleLabel.Text = value;
                this.TitleLabel.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }
        public string Text
        {
            get { return TextLabel.Text; }
            set { TextLabel.Text = value; }
        }
        public string AgreeButtonText
        {
            get { return AgreeButton.Text; }
            set { AgreeButton.Text = value; }
        }
        public string DeclineButtonText
        {
            get { return DeclineButton.Text; }
            set { DeclineButton.Text = value; }
        }

        public EventHandler OnDismiss { get; set; }
        public EventHandler OnAgree { get; set; }
        public EventHandler OnDecline { get; set; }
        public EventHandler<OnPopupResultEventArgs<bool>> OnResult { get; set; }
        /// <summary>
        /// The getter returns the live children collection, so changes to it alter the layout
        /// directly. The setter replaces all children and needs a non-null value, because foreach
        /// over null throws.
        /// </summary>
        public IList<View> InnerContent
        {
            get { return MainStackLayout.Children; }
            set
            {
                this.MainStackLayout.Children.Clear();
                foreach (var item in value)
                {
                    this.MainStackLayout.Children.Add(item);
                }
            }
        }

        public string UUID { get; set; } = "";

        public AgreeDeclinePopup()
        {
            this.InitializeComponent();

            // Button captions come from the theme's string resources, and callers may overwrite
            // them afterwards through the two text properties.
            AgreeButtonText = global::Prometheus.FirstTheme.Resources.Strings.Get("AgreeButtonLabel");
            DeclineButtonText = global::Prometheus.FirstTheme.Resources.Strings.Get("DeclineButtonLabel");

            // On each click OnResult fires first and OnDismiss second, each only if set. As a
            // result, OnAgree (raised inside OnResult) runs before the dismiss callback.
            this.AgreeButton.Clicked += (object sender, EventArgs args) =>
            {
                if (this.OnResult != null)
                {
                    this.OnResult(sender, new OnPopupResultEventArgs<bool>()
                    {
                        Result = true
                    });
                }
                if (this.OnDismiss != null)
                {
                    this.OnDismiss(sender, args);
                }
            };
            this.DeclineButton.Clicked += (object sender, EventArgs args) =>
            {
                if (this.OnResult != null)
                {
                    this.OnResult(sender, new OnPopupResultEventArgs<bool>()
                    {
                        Result = false
                    });
                }
                if (this.OnDismiss != null)
                {
                    this.OnDismiss(sender, args);
                }
            };

            // This handler is the link from the boolean result to OnAgree and OnDecline. Outside
            // handlers must be added with +=, because assigning OnResult would drop this one and
            // OnAgree and OnDecline would stop firing.
            this.OnResult += (object sender, OnPopupResultEventArgs<bool> args) =>
            {
                if (args.Result)
                {
                    if (this.OnAgree != null)
                    {
                        // The popup itself, not the clicked button, is passed as sender here,
                        // unlike OnResult and OnDismiss.
                        this.OnAgree(this, new EventArgs());
                    }
                }
                else
                {
                    if (this.OnDecline != null)
                    {
                        this.OnDecline(this, new EventArgs());
                    }
                }
            };
        }

        public bool SkipPopUpShowingRestrictions { get; set; }
    }
}
