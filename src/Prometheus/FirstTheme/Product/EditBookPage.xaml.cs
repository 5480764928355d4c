/*
 * Lets the user edit one saved product reservation. On first appearance it loads the saved booking
 * with get_data_edit, then the product, variant and site with get_data, and builds a form with a
 * title, images, box contents, date pickers, an optional time-slot selector and confirm/cancel
 * buttons. Date changes go through the SelectedStartingDate and SelectedEndingDate setters, which
 * update the pickers, rebuild both calendar popups and refetch variant data through LoadData; that
 * data can in turn rebuild the time-slot list. Picking a different slot reloads the excluded days
 * and the variant data. Confirming validates the form, turns the chosen slot label back into its
 * id and posts everything as save_data_edit, with every request going to api_add_item.php.
 */
using System;
using System.Collections.Generic;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Valsaria.UI.Forms;
using Prometheus.Core.Utils;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Navigation;
using Prometheus.UI;
using Prometheus.UI.Widgets;
using Prometheus.Admin.Reservation;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Admin.Customers;
using System.Globalization;

namespace Prometheus.FirstTheme.Product
{
    public partial class EditBookPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Id of the reservation row being edited. The constructor sets it, and it is sent with
        /// get_data_edit, get_giorni_out, get_giacenza and save_data_edit.
        /// </summary>
        public string idPrenotazioneProdotto { get; set; }
        /// <summary>
        /// Static, so every instance of the page shares it; when it is non-null, ReloadCalendars
        /// drops the today minimum and earlier dates become selectable.
        /// </summary>
        public static Clienti SelectedCliente { get; set; }
        public static Clienti SelectedFiglio { get; set; }

        /// <summary>
        /// Ensures that only the first DidAppear runs the full Refresh chain; later appearances
        /// only redraw the list.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// The saved booking returned by get_data_edit. Its ids seed RefreshData, its qta goes into
        /// every LoadData call and its data_servizio becomes the start date once the excluded days
        /// first arrive.
        /// </summary>
        public ProdottoPrenotazione CurrentProd { get; set; }

        /// <summary>
        /// Selected operator ids, each followed by a comma (for example ids 3 and 7 give "3,7,").
        /// LoadGiorniOut appends to whatever the string already holds, and LoadData sends the same
        /// string.
        /// </summary>
        public string operatoriPost { get; set; } = "";
        private Dictionary<string, string> Vettore;

        /// <summary>
        /// Chooses how the page is left: modal pages close through ControllerPage and raise
        /// OnModalClosed after a successful save, while other pages pop back on cancel.
        /// </summary>
        public bool isModal { get; set; }

        public string IdProdotto { get; set; }
        public string IdVariante { get; set; }
        public string IdImmobile { get; set; }
        public string idPrenotazioniProdotti { get; set; }
        public bool BtnContinua { get; set; }

        public string CodicePrenotazione { get; set; }
        public string QtaPrenotazione { get; set; }
        public string IdCodicePrenotazione { get; set; }
        public string IdSede { get; set; }

        public PaymentMethod Pagamento { get; set; }

        public string ValoriOpzioni { get; set; }

        public List<Periodi> PeriodiSos { get; set; }
        public string SelectedActivityId { get; set; }

        private global::Prometheus.Core.Entities.Product Product { get; set; }
        /// <summary>
        /// False after each LoadView and true after the first send attempt; from then on, date
        /// changes rerun CheckFields so required-field marks follow the new values instead of only
        /// redrawing.
        /// </summary>
        private bool _fieldsHaveBeenCheked { get; set; }

        private List<Immobile> Immobili { get; set; }
        public ProdottoVariante CurrentVariante { get; set; }
        private Negozio CurrentSede { get; set; }

        public List<ReservationUser> Operatori { get; set; }
        public List<ReservationOmbrellone> Ombrelloni { get; set; }
        public ReservationUser SelectedOperator { get; set; }
        public ReservationOmbrellone SelectedOmbrellone { get; set; }

        public EventHandler OnModalClosed { get; set; }

        public DateTime? FromCalendarDate { get; set; }
        private DateTime? _selectedStartingDate { get; set; }
        /// <summary>
        /// Backing value for SelectedEndingDate; the start setter writes it directly when it fills
        /// in an empty end date.
        /// </summary>
        public DateTime? _selectedEndingDate { get; set; }

        public DateTime? SelectedStartingDate
        {
            get
            {
                return _selectedStartingDate;
            }
            set
            {
                // Stored first because ReloadCalendars reads SelectedStartingDate back and must
                // see the new value.
                _selectedStartingDate = value;
                // The picker is null until LoadView creates it, so an early assignment only stores
                // the value, though LoadData still runs.
                if (StartingDate != null)
                {
                    if (_selectedStartingDate != null)
                    {
                        StartingDate.SelectedDate = _selectedStartingDate;
                        // The display uses current-culture month names, while server requests use
                        // yyyy-MM-dd.
                        StartingDate.Value = _selectedStartingDate.Value.ToString("dd MMMM yyyy");

                        if (EndingDate != null)
                        {
                            // An empty end defaults to the start: picking the 10th with no end
                            // chosen puts the 10th in both. Writing the backing field skips the
                            // end setter's own LoadData and reload, and the single ReloadCalendars
                            // below covers both dates.
                            if (EndingDate.SelectedDate == null)
                            {
                                _selectedEndingDate = value;
                                EndingDate.SelectedDate = _selectedStartingDate;
                                EndingDate.Value = _selectedStartingDate.Value.ToString("dd MMMM yyyy");
                            }
                        }

                        // Only the non-null branch rebuilds the calendars. ReloadCalendars clears
                        // a rejected date by assigning null, which lands in the else branch, so
                        // the two do not call each other endlessly.
                        ReloadCalendars();
                    }
                    else
                    {
                        StartingDate.SelectedDate = null;
                        StartingDate.Value = null;
                    }
                }

                // Every change, clearing included, refetches the variant data for the new range.
                LoadData("");

                // Before any send attempt the list is only redrawn on the main thread; after one,
                // the fields are validated again.
                if (_fieldsHaveBeenCheked)
                {
                    FormListView.CheckFields();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FormListView.ReloadListView();
                    });
                }
            }
        }
        public DateTime? SelectedEndingDate
        {
            get
            {
                return _selectedEndingDate;
            }
            set
            {
                // Same pattern as the start setter, but changing the end never touches the start.
                _selectedEndingDate = value;
                if (EndingDate != null)
                {
                    if (_selectedEndingDate != null)
                    {
                        EndingDate.SelectedDate = _selectedEndingDate;
                        EndingDate.Value = _selectedEndingDate.Value.ToString("dd MMMM yyyy");

                        ReloadCalendars();
                    }
                    else
                    {
                        EndingDate.SelectedDate = null;
                        EndingDate.Value = null;
                    }
                }

                LoadData("");

                if (_fieldsHaveBeenCheked)
                {
                    FormListView.CheckFields();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        FormListView.ReloadListView();
                    });
                }
            }
        }

        /// <summary>
        /// Replaced on every ReloadCalendars; stays null until the first rebuild, and
        /// ShowCalendarStart checks for that.
        /// </summary>
        public CalendarPopup CalendarStart { get; set; }
        public CalendarPopup CalendarEnd { get; set; }

        private RadioButtonView PaymentRadioView { get; set; }
        private Dictionary<string, PaymentMethod> PaymentDictionary { get; set; }

        /// <summary>
        /// True until the first successful LoadData response; it decides whether that rebuild of
        /// the slot list keeps a preselected slot.
        /// </summary>
        public bool PrimoGiro = true;

        private string codeCampi { get; set; } = "";

        public EditBookPage(string id)
        {
            InitializeComponent();
            this.Title = "Modifica";
            this.idPrenotazioneProdotto = id;
            // Label shown next to fields that FormListView treats as required.
            FormListView.DefaultNecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            // The first appearance starts the Refresh → RefreshData → LoadView chain; later
            // appearances keep the loaded data and only redraw.
            DidAppear += (sender, e) => {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FormListView.ReloadListView(true);
                    });
                }
            };

            Prometheus.TrackEvent("Page: \"Book Page\" visited (EditBookPage)");
        }

        /// <summary>
        /// Rebuilds both calendar popups from the current variant's holiday, allowed-day and
        /// weekday rules plus GiorniOut, using the dates as they were on entry. It reads
        /// CurrentVariante and Product, so it must only run after RefreshData has filled them.
        /// </summary>
        private void ReloadCalendars()
        {
            DateTime? currentStartingDate = SelectedStartingDate;
            DateTime? currentEndingDate = SelectedEndingDate;

            // Today is the earliest selectable date unless the static SelectedCliente is set, in
            // which case there is no minimum.
            var setMin = (DateTime?)DateTime.Today;
            if (SelectedCliente != null)
            {
                setMin = null;
            }

            CalendarStart = new CalendarPopup(
                CurrentVariante.ParsedFestivita,
                CurrentVariante.ParsedGiorniAmmessi,
                CurrentVariante.ParsedGiorniSettimena,
                GiorniOut,
                setMin,
                currentStartingDate
            );

            if (currentStartingDate != null)
            {
                // Alerts once for each excluded day that equals the start, comparing full DateTime
                // values including time. The date itself stays selected unless the rebuilt
                // calendar rejects it further down.
                if (GiorniOut != null && GiorniOut.Count > 0)
                {
                    foreach (var data in GiorniOut)
                    {
                        if (data == currentStartingDate)
                        {
                            _ = Prometheus.DisplayAlert("Attenzione", "Seleziona un'altra data", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                        }
                    }
                }

                DateTime? setMinEnd = setMin;

                // The end calendar starts at the chosen start date, which replaces the setMin
                // value copied just above.
                setMinEnd = currentStartingDate.Value;

                // For Quatarel products the end date is capped at 30 days after the start. For
                // example, a start of 1 March gives a latest end of 31 March.
                if (Product.Quatarel == "1")
                {
                    DateTime? maxDate = null;

                    if (currentStartingDate != null)
                    {
                        var dateToCompare = (DateTime)currentStartingDate;
                        maxDate = dateToCompare.AddDays(30);
                    }

                    CalendarEnd = new CalendarPopup(
                        CurrentVariante.ParsedFestivita,
                        CurrentVariante.ParsedGiorniAmmessi,
                        CurrentVariante.ParsedGiorniSettimena,
                        GiorniOut,
                        setMinEnd,
                        currentEndingDate,
                        maxDate
                    );
                }
                else
                {
                    CalendarEnd = new CalendarPopup(
                        CurrentVariante.ParsedFestivita,
                        CurrentVariante.ParsedGiorniAmmessi,
                        CurrentVariante.ParsedGiorniSettimena,
                        GiorniOut,
                        setMinEnd,
                        currentEndingDate
                    );
                }
            }
            else
            {
                // With no start chosen, the end calendar gets the same minimum as the start
                // calendar and no cap.
                CalendarEnd = new CalendarPopup(
                    CurrentVariante.ParsedFestivita,
                    CurrentVariante.ParsedGiorniAmmessi,
                    CurrentVariante.ParsedGiorniSettimena,
                    GiorniOut,
                    setMin,
                    currentEndingDate
                );
            }

            if (currentEndingDate != null)
            {
                if (GiorniOut != null && GiorniOut.Count > 0)
                {
                    foreach (var data in GiorniOut)
                    {
                        if (data == currentEndingDate)
                        {
                            _ = Prometheus.DisplayAlert("Attenzione", "Seleziona un'altra data", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                        }
                    }
                }
            }

            // Each pick goes through the property setter, which calls ReloadCalendars again and
            // replaces both popups, so these handlers are dropped along with the old popups.
            CalendarStart.OnResult += (s, a) =>
            {
                var result = a.Result;
                SelectedStartingDate = result;

            };

            CalendarEnd.OnResult += (s, a) =>
            {
                var result = a.Result;
                SelectedEndingDate = result;
            };

            // A start that the freshly built calendar reports as unavailable is cleared through
            // the setter, which empties the picker and refetches data.
            if (SelectedStartingDate != null)
            {
                if (!CalendarStart.IsDayAvailabe(SelectedStartingDate.Value))
                {
                    SelectedStartingDate = null;
                }
            }

            // The end is checked against the new end calendar, which carries the new minimum and,
            // for Quatarel products, the 30-day cap; a rejected end is cleared the same way.
            if (SelectedEndingDate != null)
            {
                if (!CalendarEnd.IsDayAvailabe(SelectedEndingDate.Value))
                {
                    SelectedEndingDate = null;
                }
            }
        }

        /// <summary>
        /// First step of loading: get_data_edit returns the saved booking, and a successful
        /// response continues with RefreshData, which then calls LoadView.
        /// </summary>
        public void Refresh()
        {
            IsLoading = true;
            Dictionary<String, String> getParams = new Dictionary<string, string>();

            getParams["id"] = idPrenotazioneProdotto;
            getParams["action"] = "get_data_edit";

            var helper = new HttpHelper();
            helper.Get<EditBookHttpResponse>("api_add_item.php", getParams);

            helper.OnResult += async (sender, e) => {
                var args = (HttpHelperEventArgs<EditBookHttpResponse>)e;
                var response = args.response;
                if (response.Success == 1)
                {
                    CurrentProd = response.prenotazione;
                    // Slot id and booked time are joined with "#", so id 4 and time T give "4#T".
                    // GenerateHourList compares this string with each slot id to preselect one,
                    // and LoadGiorniOut and LoadData send it until HourChanged replaces it with an
                    // id taken from HourIdAssociation.
                    IdFascia = CurrentProd.id_fascia + "#" + CurrentProd.orario;
                    IdProdotto = CurrentProd.id_prodotto;
                    Operatori = CurrentProd.operatori;

                    RefreshData();
                    IsLoading = false;
                }
                else
                {
                    IsLoading = false;
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            helper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Second step: fetches the product, variant, site, operators and umbrellas for the saved
        /// booking's product, variant, site and slot, then builds the form.
        /// </summary>
        public void RefreshData()
        {

            IsLoading = true;
            Dictionary<String, String> getParams = new Dictionary<string, string>();

            getParams["id_prodotto"] = CurrentProd.id_prodotto;
            getParams["id_var"] = CurrentProd.id_variante;
            getParams["id_sede"] = CurrentProd.id_sede;
            getParams["id_fascia"] = CurrentProd.id_fascia;
            getParams["action"] = "get_data";

            var helper = new HttpHelper();
            helper.Get<AddItemHttpResponse>("api_add_item.php", getParams);

            helper.OnResult += async (sender, e) => {
                var args = (HttpHelperEventArgs<AddItemHttpResponse>)e;
                var response = args.response;
                if (response.Success == 1)
                {
                    Immobili = response.immobili;
                    Product = response.prodotto;
                    CurrentVariante = response.prodotto_variante;
                    CurrentSede = response.sede;
                    // Replaces the operator list that came with get_data_edit.
                    Operatori = response.operatori;
                    Ombrelloni = response.ombrelloni;
                    IdVariante = response.id_var;
                    IdSede = response.id_sede;

                    LoadView();
                }
                else
                {
                    IsLoading = false;
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            helper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        private TaggedCalendarPicker StartingDate { get; set; }
        private TaggedCalendarPicker EndingDate { get; set; }

        /// <summary>
        /// Clears and rebuilds the whole form. When Product or CurrentVariante is missing it stops
        /// right after clearing, leaving an empty form.
        /// </summary>
        public void LoadView(string mode_load = null)
        {
            FormListView.ClearAll();
            // Reset so that date changes only redraw the list until the next send attempt.
            _fieldsHaveBeenCheked = false;

            if (Product == null || CurrentVariante == null)
            {
                return;
            }

            FormListView.AddSection();

            string ProdName = Product.Name;
            // The variant name is added as a second line only when there is exactly one variant
            // and its name differs from the product's.
            if (Product.Variables.Count == 1 && Product.Variables[0].nome != Product.Name)
            {
                ProdName = Product.Name + "\n" + Product.Variables[0].nome;
            }
            if (!String.IsNullOrWhiteSpace(idPrenotazioniProdotti))
            {
                ProdName = "Configura \"" + ProdName + "\"";
            }
            FormListView.AddCustomView("", new PLabel()
            {
                Text = ProdName,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 10)
            });

            if (Product.Images != null && Product.Images.Count > 0 && !String.IsNullOrWhiteSpace(Product.Images[0].Preview))
            {
                FormListView.AddCustomView("", new Xamarin.Forms.Image
                {
                    Source = Product.Images[0].Preview,
                    HeightRequest = 120,
                    VerticalOptions = LayoutOptions.Start,
                    Aspect = Aspect.AspectFill,
                     Margin = new Thickness(0, 0, 0, 10)
                });
            }


            // Box products list each contained item with its quantity and preview image under a
            // gray heading.
            if (Product.ProdottiBox != null && Product.ProdottiBox.Count > 0)
            {
                BtnContinua = true;
                FormListView.AddCustomView("", new PLabel()
                {
                    Text = global::Prometheus.FirstTheme.Resources.Strings.Get("box_prodotto_title"),
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 0, 0, 10)
                });


                foreach (var product in Product.ProdottiBox)
                {
                    // Quantity 2 of item X gives "n.2 X"; the single-variant branch below replaces
                    // that with name and variant, dropping the quantity prefix.
                    ProdName = "n." + product.Quanti + " " + product.Name;
                    if (product.Variables.Count == 1 && product.Variables[0].nome != product.Name)
                    {
                        ProdName = product.Name + "\n" + product.Variables[0].nome;
                    }
                    FormListView.AddCustomView("", new PLabel()
                    {
                        Text = ProdName,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                        Margin = new Thickness(0, 0, 0, 10)
                    });
                    if (product.Images != null && product.Images.Count > 0 && !String.IsNullOrWhiteSpace(product.Images[0].Preview))
                    {
                        FormListView.AddCustomView("", new Xamarin.Forms.Image
                        {
                            Source = product.Images[0].Preview,
                            HeightRequest = 120,
                            VerticalOptions = LayoutOptions.Start,
                            Aspect = Aspect.AspectFill,
                            Margin = new Thickness(0, 0, 0, 10)
                        });

                    }

                }
            }
            FormListView.AddSection();

            FormListView.AddSection();
            // Calendari
            if (CurrentVariante != null && CurrentVariante.data_ora_inizio == "1")
            {
                StartingDate = new TaggedCalendarPicker();
                StartingDate.ShowCalendar += (object sender, EventArgs args) =>
                {
                    ShowCalendarStart();
                };

                // This assignment runs the full setter, so ReloadCalendars and LoadData run here,
                // before LoadGiorniOut below has filled GiorniOut.
                if (FromCalendarDate != null)
                {
                    SelectedStartingDate = FromCalendarDate;
                }

                // An event date other than blank or the all-zero timestamp overrides
                // FromCalendarDate and locks the picker; DateTime.Parse reads it with the current
                // culture.
                if (!String.IsNullOrWhiteSpace(Product.DataEvento) && Product.DataEvento != "0000-00-00 00:00:00")
                {
                    SelectedStartingDate = DateTime.Parse(Product.DataEvento);
                    StartingDate.IsEnabled = false;
                }
                else
                {
                    StartingDate.IsEnabled = true;
                }

                string title = "";
                if (CurrentVariante.data_ora_fine == "1")
                {
                    title = global::Prometheus.Resources.Strings.Get("StartingDate");
                }
                else
                {
                    title = global::Prometheus.Resources.Strings.Get("Date");
                }
                View row = GetCalendarRow(StartingDate, title);
                FormListView.AddCustomView(null, row, true);

                if (CurrentVariante.data_ora_fine == "1")
                {
                    EndingDate = new TaggedCalendarPicker();

                    EndingDate.ShowCalendar += (object sender, EventArgs args) =>
                    {
                        ShowCalendarEnd();
                    };

                    EndingDate.IsEnabled = true;

                    title = global::Prometheus.Resources.Strings.Get("EndingDate");
                    row = GetCalendarRow(EndingDate, title);
                    FormListView.AddCustomView(null, row, true);
                }

                // When this fetch succeeds, it applies the saved service date through the setter,
                // which rebuilds the calendars with the excluded days.
                LoadGiorniOut();
            }

            // Built even when no slot field is shown, so HourIdAssociation exists for SendOrder
            // and HourChanged.
            GenerateHourList();
            if (CurrentVariante != null && CurrentVariante.orario == "1")
            {
                bool createField = true;
                
                if (!String.IsNullOrWhiteSpace(Product.DataEvento) && Product.DataEvento != "0000-00-00 00:00:00")
                {
                    // A fixed event date makes the slot choice optional.
                    createField = false;
                }

                FormListView.AddSelectField("id_fascia", global::Prometheus.Resources.Strings.Get("ChooseTimeSlot"), HourList, isNecessary: createField, valueChanged: HourChanged);
            }

            FormListView.AddSection();

            // Confirm validates and saves; the "Annulla" button leaves without saving.
            ConfirmDeleteButtonsView confirmButtons = new ConfirmDeleteButtonsView("Annulla");
            confirmButtons.Confirm += (sender, e) => {
                SendFiles();
            };
            confirmButtons.Delete += (sender, e) => {
                if (!isModal)
                {
                    ControllerPage.PopBack();
                }
                else
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                }
            };
            FormListView.AddCustomView(null, confirmButtons);

            Device.BeginInvokeOnMainThread(() =>
            {
                FormListView.ReloadListView();
            });

            IsLoading = false;

        }

        /// <summary>
        /// Replaces the options of the id_fascia field with fresh HourList labels. With
        /// imposta_orario false nothing is selected; with true, only the first entry flagged as
        /// selected stays selected. Flags [false, true, true] end with only the second one
        /// selected. Nothing happens if the field is not a LorvaraListCheckObject or the list is
        /// empty.
        /// </summary>
        public void ricaricaHour(bool imposta_orario = false)
        {
            ILorvaraListViewItem item = FormListView.GetItemByTag("id_fascia");
            GenerateHourList();

            var nuovaLista = new List<ILorvaraListCheckChildren>();

            if (item is LorvaraListCheckObject && HourList != null && HourList.Count > 0)
            {

                bool prima = false;
                for(int i = 0; i < HourList.Count; i++)
                {
                    LorvaraListCheckChildrenObject newitem = new LorvaraListCheckChildrenObject()
                    {
                        Text = HourList[i].Key,
                        CheckedImage = ImageSource.FromFile("checkBig.png"),
                        IsSelected = false
                    };

                    if (imposta_orario == true)
                    {
                        newitem = new LorvaraListCheckChildrenObject()
                        {
                            Text = HourList[i].Key,
                            CheckedImage = ImageSource.FromFile("checkBig.png"),
                            IsSelected = HourList[i].Value,
                        };
                        if (prima == true)
                        {
                            newitem = new LorvaraListCheckChildrenObject()
                            {
                                Text = HourList[i].Key,
                                CheckedImage = ImageSource.FromFile("checkBig.png"),
                                IsSelected = false
                            };
                        }
                    }

                    // Set after the item is built, so the first flagged item keeps its selection
                    // and only later ones are cleared.
                    if (HourList[i].Value == true) { prima = true; }

                    nuovaLista.Add(newitem);
                }
                ((LorvaraListCheckObject)item).Options = nuovaLista;
                ((LorvaraListCheckObject)item).Tag = "id_fascia";

                Device.BeginInvokeOnMainThread(() =>
                {
                    FormListView.ReloadListView(true);
                });
            }
        }

        private int indiceField { get; set; }

        /// <summary>
        /// Every confirm runs CheckFields, so a second tap checks the fields again before
        /// resending.
        /// </summary>
        private void SendFiles()
        {
            if (FormListView.CheckFields())
            {
                IsLoading = true;

                SendOrder();
            }
            else
            {
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), $"{Valsaria.Resources.Strings.Get("RequiredFieldsError")}.", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
            }
        }

        /// <summary>
        /// Collects the form values, adds the real slot id and the dates, then posts them.
        /// </summary>
        private void SendOrder()
        {
            try
            {
                var uploadParams = FormListView.GetAllValues();

                // The form holds the displayed label, which is swapped for its slot id here; a
                // label that is not in the map is sent unchanged.
                if (uploadParams.ContainsKey("id_fascia") && HourIdAssociation.ContainsKey(uploadParams["id_fascia"]))
                {
                    uploadParams["id_fascia"] = HourIdAssociation[uploadParams["id_fascia"]];
                }

                if(SelectedStartingDate != null)
                {
                    // Dates go to the server as yyyy-MM-dd, unlike the dd MMMM yyyy shown in the
                    // pickers.
                    uploadParams["data_servizio"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");
                }

                if (SelectedEndingDate != null)
                {
                    uploadParams["data_servizio_fine"] = SelectedEndingDate.Value.ToString("yyyy-MM-dd");
                }

                SendRequest(uploadParams);
            }
            catch (Exception e)
            {
                // Covers only building the values and starting the request; server replies are
                // handled in SendRequest's callbacks.
                Prometheus.DisplayUnknownError(e);
            }

            // Set even when an exception was caught, so later date changes revalidate the form.
            _fieldsHaveBeenCheked = true;
        }

        /// <summary>
        /// Posts the form values as the body, with the reservation id and the save_data_edit action
        /// in the query.
        /// </summary>
        private void SendRequest(Dictionary<string, string> postParams)
        {
            if (postParams == null)
            {
                postParams = new Dictionary<string, string>();
            }
            IsLoading = true;

            Dictionary<String, String> getParams = new Dictionary<string, string>();
            getParams["id_prenotazione_prodotto"] = idPrenotazioneProdotto;
            getParams["action"] = "save_data_edit";

            var helper = new HttpHelper();
            helper.Post<SendOrderHttpResponse>("api_add_item.php", getParams, postParams);

            helper.OnResult += async (sender, e) => {
                var args = (HttpHelperEventArgs<SendOrderHttpResponse>)e;
                var response = args.response;

                IsLoading = false;
                if (response.Success == 1)
                {
                    // After a successful save, a non-modal page only stops loading and stays open.
                    if (isModal)
                    {
                        // Raised before the modal page is reset and closed.
                        OnModalClosed(sender, e);
                        ControllerPage.ResetCustomControllerPage();
                        ControllerPage.CloseModalPage();
                    }
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            helper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };

        }

        /// <summary>
        /// The popups exist only after ReloadCalendars has run; a tap before that does nothing.
        /// </summary>
        private void ShowCalendarStart()
        {
            if (CalendarStart != null)
            {
                ControllerPage.ShowPopup(CalendarStart);
            }
        }

        private void ShowCalendarEnd()
        {
            if (CalendarEnd != null)
            {
                ControllerPage.ShowPopup(CalendarEnd);
            }
        }

        private List<KeyValuePair<string, bool>> VariablesList { get; set; }
        private Dictionary<string, string> VariablesIdAssociation { get; set; }

        /// <summary>
        /// One entry per slot, in fasce_orarie order: the display label and whether it is selected.
        /// </summary>
        private List<KeyValuePair<string, bool>> HourList { get; set; }
        private string SelectedHour { get; set; }
        private string IdFascia { get; set; }
        /// <summary>
        /// Maps each label to its slot id; when two slots share a label, the first id is kept.
        /// </summary>
        private Dictionary<string, string> HourIdAssociation { get; set; }
        /// <summary>
        /// Rebuilds HourList and HourIdAssociation from CurrentVariante.fasce_orarie; both stay
        /// empty when the variant or its slots are missing.
        /// </summary>
        private void GenerateHourList()
        {
            HourList = new List<KeyValuePair<string, bool>>();
            HourIdAssociation = new Dictionary<string, string>();
            if (CurrentVariante == null || CurrentVariante.fasce_orarie == null)
            {
                return;
            }

            for (int i = 0; i < CurrentVariante.fasce_orarie.Count; i++)
            {
                // The label is "dalle - alle", or dalle alone when alle is blank.
                var value = CurrentVariante.fasce_orarie[i].dalle;
                if (!String.IsNullOrWhiteSpace(CurrentVariante.fasce_orarie[i].alle))
                {
                    value = $"{value} - {CurrentVariante.fasce_orarie[i].alle}";
                }

                // With no IdFascia the first slot is selected; otherwise only a slot whose id
                // equals IdFascia is, so none is selected if nothing matches.
                bool selected = (i == 0);
                if (IdFascia != null)
                {
                    if (CurrentVariante.fasce_orarie[i].id == IdFascia)
                    {
                        selected = true;
                    }
                    else
                    {
                        selected = false;
                    }
                }

                var item = new KeyValuePair<string, bool>(value, selected);
                if (selected)
                {
                    // When several slots are selected, SelectedHour ends up as the last one's
                    // label.
                    SelectedHour = value;
                    ILorvaraListViewItem field = FormListView.GetItemByTag("id_fascia");
                }

                HourList.Add(item);
                if (!HourIdAssociation.ContainsKey(value))
                {
                    HourIdAssociation.Add(value, CurrentVariante.fasce_orarie[i].id);
                }
            }
        }

        /// <summary>
        /// Receives the chosen label. Unknown labels are ignored, and choosing the current slot
        /// again triggers no refetch.
        /// </summary>
        private void HourChanged(string newValue)
        {
            if (HourIdAssociation.ContainsKey(newValue))
            {
                var newIdFascia = HourIdAssociation[newValue];
                if (newIdFascia != IdFascia)
                {
                IdFascia = newIdFascia;
                // skip=true keeps the current start date and only rebuilds the calendars with the
                // new excluded days; "fasce_orarie" stops LoadData from rebuilding the slot list
                // the user is editing.
                LoadGiorniOut(true);
                LoadData("fasce_orarie");
                }
            }
        }

        /// <summary>
        /// Dates returned by get_giorni_out. They are passed to both popups and compared with the
        /// selected dates, and stay null until the first successful response.
        /// </summary>
        public List<DateTime> GiorniOut { get; set; }

        /// <summary>
        /// Fetches the excluded days for the current product, variant, slot, site and operators.
        /// skip decides whether to apply the saved start date or only rebuild the calendars.
        /// </summary>
        private void LoadGiorniOut(bool skip = false)
        {
            Dictionary<String, String> getParams = new Dictionary<string, string>();

            getParams["id_prodotto"] = IdProdotto;
            getParams["id_var"] = IdVariante;
            getParams["id_fascia"] = IdFascia;
            getParams["id_sede"] = IdSede;
            getParams["action"] = "get_giorni_out";
            getParams["id_prenotazione_prodotto"] = idPrenotazioneProdotto;
           
            if (Operatori != null)
            {
                foreach (var item in Operatori)
                {
                    if (item.is_selected)
                    {
                        operatoriPost = operatoriPost + item.id + ",";
                    }
                }
                getParams["operatori"] = operatoriPost;
            }
            var helper = new HttpHelper();
            helper.Get<CheckGiorniOutHttpResponse>("api_add_item.php", getParams);
            helper.OnResult += (sender, e) => {
                var args = (HttpHelperEventArgs<CheckGiorniOutHttpResponse>)e;
                var response = args.response;
                if (response.Success == 1)
                {
                    GiorniOut = response.giorni_out;

                    if (!skip)
                    {
                        // The saved data_servizio is read as yyyy-MM-dd in the invariant culture
                        // and applied through the setter. Only LoadView calls with skip false, and
                        // only inside the date branch, so StartingDate exists here.
                        var startDate = DateTime.ParseExact(CurrentProd.data_servizio, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                        StartingDate.SelectedDate = startDate;
                        StartingDate.Value = startDate.ToString("dd MMMM yyyy");
                        SelectedStartingDate = startDate;
                    } else
                    {
                        ReloadCalendars();
                    }
                    

                }
                else
                {
                    DisplayAlert("Errore", response.Error, "Chiudi");

                }
            };

            helper.OnError += async (sender, e) => {
                await Prometheus.DisplayUnknownError(e);
            };

        }

        /// <summary>
        /// Posts get_giacenza with the quantity, dates, slot, site, operators and variant, with an
        /// empty body, and replaces CurrentVariante with the returned variant. A toexclude of
        /// "fasce_orarie" or "all" keeps the current slot list.
        /// </summary>
        public void LoadData(string toexclude="")
        {
            // App-wide loading flag; both the result and the error callbacks clear it.
            Prometheus.AppIsLoading = true;
            Dictionary<String, String> getParams = new Dictionary<string, string>();

            getParams["qta"] = CurrentProd.qta;

            getParams["id_prodotto"] = IdProdotto;
            if (SelectedStartingDate != null)
            {
                getParams["data_servizio"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");
            }
            if (SelectedEndingDate != null)
            {
                getParams["data_servizio_fine"] = SelectedEndingDate.Value.ToString("yyyy-MM-dd");
            }

            if (!String.IsNullOrWhiteSpace(IdFascia))
            {
                getParams["id_fascia"] = IdFascia;
            }
            if (!String.IsNullOrWhiteSpace(IdSede))
            {
                getParams["id_sede"] = IdSede;
            }
           
            if (!String.IsNullOrWhiteSpace(operatoriPost))
            {
                getParams["operatori"] = operatoriPost;
            }

            if (CurrentVariante != null && !String.IsNullOrWhiteSpace(CurrentVariante.id))
            {
                getParams["id_var"] = CurrentVariante.id;
            }

            getParams["action"] = "get_giacenza";
            getParams["id_prenotazione_prodotto"] = idPrenotazioneProdotto;

            Dictionary<String, String> postParams = new Dictionary<string, string>();

            var helper = new HttpHelper();
            helper.Post<AggiornaGiacenzaHttpResponse>("api_add_item.php", getParams, postParams);
            helper.OnResult += (sender, e) => {
                var args = (HttpHelperEventArgs<AggiornaGiacenzaHttpResponse>)e;
                var response = args.response;
                if (response.Success == 1)
                {
                    // Replaced as a whole, so the calendar rules ReloadCalendars reads next come
                    // from the latest response.
                    CurrentVariante = response.prodotto_variante;

                    // The first successful response rebuilds the slots keeping a preselection;
                    // later ones rebuild them with none selected, so the slot must be picked again
                    // after the dates change. PrimoGiro is cleared even when that rebuild is
                    // skipped.
                    if (PrimoGiro == false)
                    {
                        if (toexclude != "fasce_orarie" && toexclude != "all" && response.fasce_orarie != null)
                        {
                            CurrentVariante.fasce_orarie = response.fasce_orarie;
                            ricaricaHour(false);
                        }
                    } else
                    {
                        if (toexclude != "fasce_orarie" && toexclude != "all" && response.fasce_orarie != null)
                        {
                            CurrentVariante.fasce_orarie = response.fasce_orarie;
                            ricaricaHour(true);
                        }

                        PrimoGiro = false;
                    }

                    int giacenzaint = 0;
                    // giacenza is nullable and counts as 0 when it is missing.
                    if (CurrentVariante.giacenza_reale.giacenza != null)
                    {
                        giacenzaint = (int)CurrentVariante.giacenza_reale.giacenza;
                    }

                }
                else
                {
                    DisplayAlert("Errore", response.Error, "Chiudi");
                }
                Prometheus.AppIsLoading = false;

            };

            helper.OnError += async (sender, e) => {
                await Prometheus.DisplayUnknownError(e);
                Prometheus.AppIsLoading = false;
            };
        }

        /// <summary>
        /// Wraps the picker and its title in a LorvaraWrapperView row for the form.
        /// </summary>
        private View GetCalendarRow(TaggedCalendarPicker picker, string title)
        {
            var view = GetLorvaraView(picker, title);
            return view;
        }

        private View GetLorvaraView(View view, string title)
        {
            var result = new LorvaraWrapperView(title, view);
            return result;
        }

        /// <summary>
        /// Returns true only if some conditional entry names id_campo and lists at least one
        /// dependent field; returns false when the variant has no conditions.
        /// </summary>
        private bool CheckCampoifReload(string id_campo)
        {
            if (CurrentVariante.valori_condizionali_campi == null || CurrentVariante.valori_condizionali_campi.Count == 0)
            {
                return false;
            }

            foreach (var item in CurrentVariante.valori_condizionali_campi)
            {
                if(item.campo == id_campo && item.campi != null && item.campi.Count>0)
                {
                    return true;
                }

            }

            return false;
        }
       
    }
}
