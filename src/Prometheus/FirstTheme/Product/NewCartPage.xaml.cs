using System;
using System.Timers;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Valsaria.UI.Pages;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Admin.Tables;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Navigation;
using Prometheus.Core;
using Prometheus.Helpers;
using Prometheus.Resources;
using Valsaria.UI.Forms;
using Prometheus.Core.Utils;
using Prometheus.Core.Social;
using Prometheus.FirstTheme.Resources;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Models;
using System.Reflection;
using Prometheus.FirstTheme.User.Core;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Globalization;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.FirstTheme.Product
{
    public partial class NewCartPage : LoadingPage, IRefreshablePage
    {
        private bool _loaded = false;

        private int indice_province = 0;
        private int indice_comuni = 0;
        private int indice_cap = 0;
        private string pagato = "";
        public NewCartPage(string idOrder, bool isTableCart) : this(null, null, false)
        {
            IdOrder = idOrder;
            IsTableCart = isTableCart;
        }

        public string SelectedActivityId { get; set; }
        public string SelectedCustomerId { get; set; }
        public string SelectedFiglioId { get; set; }
        public string ConsegnaSelected { get; set; } = "";
        public bool Domicilio { get; set; } = false;
        public bool ConsegnaDomicilio { get; set; }
        public bool SceltaConsegna { get; set; } = false;
        public bool SceltaPagamento { get; set; } = true;
        public double CostoSpedizione { get; set; } = 0;
        private string ProdIds { get; set; } = "";

        public static NewOrderPage fromPage { get; set; }
        public bool Payed { get; set; }
        public string IdOrder { get; set; }
        private int BuonoSpesaDenied { get; set; }
        private ContentView NothingToShowContent { get; set; }
        public bool isModal { get; set; }
        public PrenotazioneNew CurrentOrder { get; set; }
        public List<BannerGeneric> BannerList { get; set; }
        public bool IsCustomerOfTable { get; set; }
        public Tavoli CustomerOfTable { get; set; }
        public PrezziCarrelloView priceView { get; set; }
        private bool IsTableCart { get; set; }
        public string ValoriOpzioni { get; set; }
        public EventHandler OnModalClosed { get; set; }

        public Dictionary<string, string> CampiLastValSelectedIdsAssociation { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, double> CampiLastValIdsAssociation { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, string> CampiOriginalValuesAssociation { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> DestinazioneTextfieldValues = new Dictionary<string, string>();
        public Dictionary<string, string> ComuniTextfieldValues = new Dictionary<string, string>();

        private Dictionary<string, string> ValuesOrderPriceDestAssociation = new Dictionary<string, string>();
        private Dictionary<string, string> ValuesOrderImportoZeroDestAssociation = new Dictionary<string, string>();
        private Dictionary<string, string> ValuesOrderIdsDestAssociation = new Dictionary<string, string>();
        private Dictionary<string, int> ValuesOrderPriceDestNameCount = new Dictionary<string, int>();
        private string saveConsegna = "0";

        public NewCartPage(PrenotazioneNew currentOrder = null, PaymentMethod selectedPaymentMethod = null, bool confirmOrder = true) : base()
        {
            InitializeComponent();
            if (confirmOrder)
            {
                Prometheus.FacebookTrackEvent(global::Prometheus.Core.Social.Facebook.FBAppEventName.InitiatedCheckout, new System.Collections.Generic.Dictionary<string, object>());
                if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello))
                {
                    Title = global::Prometheus.FirstTheme.Resources.Strings.Get("SummaryCart") + " " + Configs.DicituraCarrello;
                }
                else
                {
                    Title = global::Prometheus.FirstTheme.Resources.Strings.Get("SummaryCart") + " " + global::Prometheus.Resources.Strings.Get("Cart");
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello))
                {
                    Title = Configs.DicituraCarrello;
                }
                else
                {
                    Title = global::Prometheus.Resources.Strings.Get("Cart");
                }
            }

            CurrentOrder = currentOrder;
            SelectedPaymentMethod = selectedPaymentMethod;
            Confirming = confirmOrder;

            if (Configs.CustomerOfTable != null && !string.IsNullOrEmpty(Configs.CustomerOfTable.numero))
            {
                Title = "Riepilogo Tavolo " + Configs.CustomerOfTable.numero;
            }
            if (string.IsNullOrWhiteSpace(IdOrder) && CurrentOrder != null)
            {
                IdOrder = CurrentOrder.id;
            }
            ToolbarItems.Add(new ToolbarItem("Svuota", "trashWhite.png", () => { EmptyCart(); return; }, ToolbarItemOrder.Default, 0));

            this.DidAppear += (object sender, EventArgs e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    if (CurrentOrder == null)
                    {
                        Refresh();
                    }
                    else
                    {
                        this.LoadView();
                    }
                }
            };
            SubmitButton.Text = global::Prometheus.Resources.Strings.Get("ConfirmSelected").ToUpper();
            Prometheus.TrackEvent("Page: \"Cart Page\" visited (NewCartPage)");
        }

        public async void EmptyCart()
        {
            if (CurrentOrder == null || CurrentOrder.id == null)
            {
                return;
            }
            bool confirm = await Prometheus.DisplayAlert(Strings.Get("Warning"), global::Prometheus.Resources.Strings.Get("DeleteCart"), Strings.Get("Delete"), Strings.Get("Cancel"), Valsaria.Utils.AlertKind.Generic);
            if (confirm)
            {
                var myParams = new Dictionary<string, string>();
                myParams["id_order"] = CurrentOrder.id;
                var confirmCartHelper = new HttpHelper();
                confirmCartHelper.Post<Valsaria.Utils.HttpResponse>("api_carrello_v3.php", new Dictionary<string, string>()
                {
                    { "action", "empty_cart" }
                }, myParams);

                confirmCartHelper.OnResult += async (object s, EventArgs ev) =>
                {
                    var loginArgs = ((Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)ev);
                    var loginResponse = loginArgs.response;
                    if (loginResponse.Success == 1)
                    {
                        NotificationManager.UpdateBadge(false);
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(Strings.Get("Error"), loginResponse.Error, Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ControllerPage.ResetCustomControllerPage();
                        ControllerPage.CloseModalPage();
                    });
                };

                confirmCartHelper.OnError += async (object s, Exception ev) =>
                {
                    await Prometheus.DisplayUnknownError(ev);
                };
            }
        }

        public void Refresh()
        {
            Refresh(true);
        }

        public void Refresh(bool ShowLoader)
        {
            SubmitButton.IsVisible = false;
            var callback = new Action<ConfirmCartHttpResponse>((response) =>
            {
                CurrentOrder = response.prenotazioni;
                IdOrder = response.prenotazioni.id;
                this.BannerList = response.banner;
                BuonoSpesaDenied = CurrentOrder.buono_spesa_denied;
                if (Configs.CustomerOfTable != null && !string.IsNullOrEmpty(Configs.CustomerOfTable.numero))
                {
                    if (CurrentOrder.da_confermare)
                    {
                        this.Title += " - Conferma i prodotti aggiunti al carrello";
                    }
                }
                this.LoadView();
                if (CurrentOrder != null && !CurrentOrder.da_confermare)
                {
                    SubmitButton.Text = "Procedi al pagamento";
                }
            });
            SubmitButton.IsVisible = false;
            LoadRequest(completionCallBack: callback, showLoader: ShowLoader);
        }

        List<PrenotazioneProdottoView> _selectedProds { get; set; }
        Valsaria.UI.Widgets.RadioButtonView PaymentRadioView { get; set; }
        List<PaymentCaratteristiche> PaymentCaratt { get; set; }
        Dictionary<string, PaymentMethod> PaymentDictionary { get; set; }

        PrenotazioneProdottoView GetProdPrenView(ProdottoPrenotazione prod, bool canMoove = false)
        {
            var view = new PrenotazioneProdottoView(prod, this, Confirming, null, canMoove, null, null);

            view.ItemDeleted += (object sender, EventArgs args) => { this.Refresh(); };
            view.QtyChanged += (object sender, EventArgs args) => { this.Refresh(); };
            view.SelectionChanged += (object sender, EventArgs args) =>
            {
                if ((((PrenotazioneProdottoView)sender).IsSelected) && (!_selectedProds.Contains((PrenotazioneProdottoView)sender)))
                {
                    _selectedProds.Add((PrenotazioneProdottoView)sender);
                    foreach (var item in ProdStack.Children)
                    {
                        if (item is PrenotazioneProdottoView)
                        {
                            if ((((PrenotazioneProdottoView)item).CurrentProd.id != ((PrenotazioneProdottoView)sender).CurrentProd.id))
                            {
                                if (!string.IsNullOrEmpty(((PrenotazioneProdottoView)item).IdPrenotazioneProdottoOmaggio) && ((PrenotazioneProdottoView)item).IdPrenotazioneProdottoOmaggio == ((PrenotazioneProdottoView)sender).CurrentProd.id)
                                {
                                    _selectedProds.Add(((PrenotazioneProdottoView)item));
                                    ((PrenotazioneProdottoView)item).IsSelected = true;
                                }
                                if (!string.IsNullOrEmpty(((PrenotazioneProdottoView)item).IdPrenotazioneProdottoBox) && ((PrenotazioneProdottoView)item).IdPrenotazioneProdottoBox == ((PrenotazioneProdottoView)sender).CurrentProd.id)
                                {
                                    _selectedProds.Add(((PrenotazioneProdottoView)item));
                                    ((PrenotazioneProdottoView)item).IsSelected = true;
                                }
                            }
                        }
                    }
                }
                else if ((!((PrenotazioneProdottoView)sender).IsSelected) && (_selectedProds.Contains((PrenotazioneProdottoView)sender)))
                {
                    _selectedProds.Remove((PrenotazioneProdottoView)sender);
                    foreach (var item in ProdStack.Children)
                    {
                        if (item is PrenotazioneProdottoView)
                        {
                            if ((((PrenotazioneProdottoView)item).CurrentProd.id != ((PrenotazioneProdottoView)sender).CurrentProd.id))
                            {
                                if (!string.IsNullOrEmpty(((PrenotazioneProdottoView)item).IdPrenotazioneProdottoOmaggio) && ((PrenotazioneProdottoView)item).IdPrenotazioneProdottoOmaggio == ((PrenotazioneProdottoView)sender).CurrentProd.id)
                                {
                                    _selectedProds.Remove(((PrenotazioneProdottoView)item));
                                    ((PrenotazioneProdottoView)item).IsSelected = false;
                                }
                                if (!string.IsNullOrEmpty(((PrenotazioneProdottoView)item).IdPrenotazioneProdottoBox) && ((PrenotazioneProdottoView)item).IdPrenotazioneProdottoBox == ((PrenotazioneProdottoView)sender).CurrentProd.id)
                                {
                                    _selectedProds.Remove(((PrenotazioneProdottoView)item));
                                    ((PrenotazioneProdottoView)item).IsSelected = false;
                                }
                            }
                        }
                    }

                }
                if (_selectedProds.Count == 0)
                {
                    ButtonStack.IsVisible = false;
                }
                else
                {
                    PaymentStack.IsVisible = true;
                    ButtonStack.IsVisible = true;
                }
            };

            if (canMoove)
            {
                view.MoveProd += (object sender, EventArgs args) => { this.MooveProd(prod.id); };
            }
            return view;
        }

        public void CheckMetodiPagamento(bool deseleziona = true, string consegna = null)
        {
            if (deseleziona)
            {
                if (PaymentRadioView != null)
                {
                    PaymentRadioView.Select(null);
                    ImpostaCostoPagamento();
                }
            }
            if (PaymentRadioView != null)
            {
                List<Valsaria.UI.Widgets.Core.RadioView> views_to_change = PaymentRadioView.GetValori();
                if (views_to_change != null && views_to_change.Count > 0)
                {
                    int indexPagamento = 0;
                    foreach (var view in views_to_change)
                    {
                        if (PaymentCaratt != null)
                        {
                            if (CurrentOrder.consegna == 1 || consegna == "1") //aggiungo solo se il cliente ha selezionato la spedizione a casa
                            {
                                if (Configs.IsTableCustomer && PaymentCaratt[indexPagamento].ritiro_in_sede != PaymentCaratt[indexPagamento].consegna) //se sono un cliente "tavolo"
                                {
                                    PaymentRadioView.MostraNascondi(view, false);
                                    if (SelectedPaymentMethod != null && SelectedPaymentMethod.Id == PaymentCaratt[indexPagamento].id)
                                    {
                                        PaymentRadioView.Select(null);
                                        ImpostaCostoPagamento();
                                    }
                                }
                                else if (PaymentCaratt[indexPagamento].checkin == 0)
                                {
                                    if (PaymentCaratt[indexPagamento].consegna == 0)
                                    {
                                        PaymentRadioView.MostraNascondi(view, false);
                                        if (SelectedPaymentMethod != null && SelectedPaymentMethod.Id == PaymentCaratt[indexPagamento].id)
                                        {
                                            PaymentRadioView.Select(null);
                                            ImpostaCostoPagamento();
                                        }
                                    }
                                    else if (PaymentCaratt[indexPagamento].consegna == 1)
                                    {
                                        PaymentRadioView.MostraNascondi(view, true);
                                    }
                                    else if (PaymentCaratt[indexPagamento].ritiro_in_sede == 1)
                                    {
                                        PaymentRadioView.MostraNascondi(view, false);
                                    }
                                }
                            }
                            else
                            {
                                if (Configs.IsTableCustomer && PaymentCaratt[indexPagamento].ritiro_in_sede != PaymentCaratt[indexPagamento].consegna) //se sono un cliente "tavolo"
                                {
                                    PaymentRadioView.MostraNascondi(view, false);
                                    if (SelectedPaymentMethod != null && SelectedPaymentMethod.Id == PaymentCaratt[indexPagamento].id)
                                    {
                                        PaymentRadioView.Select(null);
                                        ImpostaCostoPagamento();
                                    }
                                }
                                else if (PaymentCaratt[indexPagamento].checkin == 0)
                                {
                                    if (PaymentCaratt[indexPagamento].ritiro_in_sede == 0)
                                    {
                                        PaymentRadioView.MostraNascondi(view, false);
                                        if (SelectedPaymentMethod != null && SelectedPaymentMethod.Id == PaymentCaratt[indexPagamento].id)
                                        {
                                            PaymentRadioView.Select(null);
                                            ImpostaCostoPagamento();
                                        }
                                    }
                                    else
                                    {
                                        PaymentRadioView.MostraNascondi(view, true);
                                    }
                                }
                            }
                        }
                        indexPagamento++;
                    }
                }
            }
        }

        public void CheckConsegna(bool deseleziona = true)
        {
            //il carrello deve avere al suo interno almeno un prodotto con la possibilità di essere spedito!
            bool ciSonoProdottiPerConsegna = false;
            foreach (var item in ProdStack.Children)
            {
                if (item is PrenotazioneProdottoView && string.IsNullOrEmpty(((PrenotazioneProdottoView)(object)item).IdPrenotazioneProdottoOmaggio))
                {
                    if (((PrenotazioneProdottoView)(object)item).CurrentProd != null && ((PrenotazioneProdottoView)(object)item).IsSelected && ((PrenotazioneProdottoView)(object)item).CurrentProd.variante.consegna != 0)
                    {
                        ciSonoProdottiPerConsegna = true;
                    }
                }
            }
            if (ciSonoProdottiPerConsegna)
            {
                if (CurrentOrder.consegna == 1)
                {
                    //ho già fatto a monte il check in questo caso, aggiungo quindi i campi di spedizione
                    AddDestinazioneFields(true);
                    CurrentOrder.shipping_real = CurrentOrder.shipping;
                    if (priceView != null)
                    {
                        if (CurrentOrder.vis_prezzo_nascosto)
                        {
                            PaymentStack.IsVisible = true;
                        }
                    }
                }
                else if (CurrentOrder.consegna == 2)
                {
                    //se è un'opzione selezionabile faccio il check del check selezionato
                    var campo_spedizione = FormListView.GetItemByTag("opzione_domicilio");
                    campo_spedizione.IsEnabled = true;
                    campo_spedizione.IsVisible = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FormListView.ReloadListView(true);
                    });
                    if (campo_spedizione.Value == "Si")
                    {
                        AddDestinazioneFields(true);
                        CurrentOrder.shipping_real = CurrentOrder.shipping;
                    }
                }
            }
            else
            {
                if (CurrentOrder.consegna == 1)
                {
                    AddDestinazioneFields(false);
                    CurrentOrder.shipping_real = 0;
                    CostoSpedizione = 0;
                    if (priceView != null)
                    {
                        priceView.CostoSpedizione = 0;
                    }
                }
                else if (CurrentOrder.consegna == 2)
                {
                    //non c'è nessun prodotto per il delivery e lo nascondo se è opzionale
                    var campo_spedizione = FormListView.GetItemByTag("opzione_domicilio");
                    campo_spedizione.IsEnabled = false;
                    campo_spedizione.IsVisible = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FormListView.ReloadListView(true);
                    });
                    AddDestinazioneFields(false);
                    CurrentOrder.shipping_real = 0;
                    CostoSpedizione = 0;
                    if (priceView != null)
                    {
                        priceView.CostoSpedizione = 0;
                    }
                }
            }
        }

        async void MooveProd(string pp_id)
        {
            if (CurrentOrder == null || CurrentOrder.portate == null || CurrentOrder.portate.Count == 0)
            {
                await Prometheus.DisplayUnknownError(null);
                return;
            }

            var choices = new List<String>();
            var coursesValue = new Dictionary<string, string>();
            for (int i = 0; i < CurrentOrder.portate.Count; i++)
            {
                var portata = CurrentOrder.portate[i];
                var portata_name = portata.name;
                var label = ((i + 1).ToString() + " - " + portata_name);
                choices.Add(label);
                coursesValue[label] = portata.order;
            }

            string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("In quale portata vuoi spostare questa pietanza?", "Cancella", null, choices.ToArray());

            if (action != null && coursesValue.ContainsKey(action))
            {
                IsLoading = true;
                var toPost = new Dictionary<string, string>();
                toPost["id_prodotto_prenotazione"] = pp_id;
                toPost["ordine_pietanza"] = coursesValue[action];
                var myParams = new Dictionary<string, string>();
                myParams["action"] = "moove_prod";
                if (!string.IsNullOrWhiteSpace(this.SelectedActivityId))
                {
                    myParams["selected_activity_id"] = this.SelectedActivityId;
                }
                if (!string.IsNullOrWhiteSpace(this.SelectedCustomerId))
                {
                    myParams["selected_customer_id"] = this.SelectedCustomerId;
                }

                var helper = new HttpHelper();
                helper.Post<ConfirmCartHttpResponse>("api_carrello_v3.php", myParams, toPost);

                helper.OnResult += async (object sender, EventArgs e) =>
                {
                    var loginArgs = ((Valsaria.Utils.HttpHelperEventArgs<ConfirmCartHttpResponse>)e);
                    var response = loginArgs.response;
                    IsLoading = false;
                    if (response.Success == 1)
                    {
                        Refresh();
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                        if (response.ErrorCode == "need_refresh")
                        {
                            await Task.Delay(200);
                            Refresh();
                        }
                    }
                };

                helper.OnError += async (object sender, Exception e) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                };
            }
        }

        public List<ITaggedField> fileFields { get; set; }

        private string volume_L { get; set; }
        private string volume_P { get; set; }
        private string volume_H { get; set; }

        private void Add_LPH()
        {
            this.OpzioniStack.IsVisible = true;
            this.FormListView.IsVisible = true;

            this.FormListView.DefaultNecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");
            this.FormListView.ClearAll();
            this.FormListView.AddSection("Inserisci le dimensioni della scatola in cm (LxPxH)");

            Action<string> saveVolL = (newVal) =>
            {
                this.volume_L = newVal;
                CalcolaPesoVolumetrico();
            };

            Action<string> saveVolP = (newVal) =>
            {
                this.volume_P = newVal;
                CalcolaPesoVolumetrico();
            };

            Action<string> saveVolH = (newVal) =>
            {
                this.volume_H = newVal;
                CalcolaPesoVolumetrico();
            };

            this.FormListView.AddTextRow("volume_L", "L", "", false, true, false, saveVolL);
            this.FormListView.AddTextRow("volume_P", "P", "", false, true, false, saveVolP);
            this.FormListView.AddTextRow("volume_H", "H", "", false, true, false, saveVolH);
            this.FormListView.AddTextRow("peso_volumetrico", "Peso volumetrico", "", false, false, false);
            this.FormListView.ReloadListView(false);
            this.FormListView.HeightRequest = 330;
        }

        public class VolumeHttpResponse : Valsaria.Utils.HttpResponse
        {
            public VolumeHttpResponse() : base()
            {
            }
            public string peso_volumetrico { get; set; }
            public string costo_spedizione { get; set; }
        }

        private void CalcolaPesoVolumetrico()
        {
            bool canGo = true;

            double doubleHolder;


            if (!string.IsNullOrEmpty(this.volume_L))
            {
                if (!(double.TryParse(this.volume_L, out doubleHolder)))
                {
                    canGo = false;
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "L: specifica un valore numerico", "OK", Valsaria.Utils.AlertKind.Error);
                }
            }
            else
            {
                canGo = false;
            }
            if (!string.IsNullOrEmpty(this.volume_P))
            {
                if (!(double.TryParse(this.volume_P, out doubleHolder)))
                {
                    canGo = false;
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "P: specifica un valore numerico", "OK", Valsaria.Utils.AlertKind.Error);
                }
            }
            else
            {
                canGo = false;
            }
            if (!string.IsNullOrEmpty(this.volume_H))
            {
                if (!(double.TryParse(this.volume_H, out doubleHolder)))
                {
                    canGo = false;
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "H: specifica un valore numerico", "OK", Valsaria.Utils.AlertKind.Error);
                }
            }
            else
            {
                canGo = false;
            }

            if (canGo)
            {
                var myParams = new Dictionary<string, string>();
                myParams["id_prenotazione"] = CurrentOrder.id;
                myParams["volume_L"] = this.volume_L;
                myParams["volume_P"] = this.volume_P;
                myParams["volume_H"] = this.volume_H;
                myParams["action"] = "calcola_volume";

                var helper = new HttpHelper();
                helper.Get<VolumeHttpResponse>("api_carrello_v3.php", myParams);

                helper.OnResult += (object sender, EventArgs e) =>
                {
                    var loader = ((Valsaria.Utils.HttpHelperEventArgs<VolumeHttpResponse>)e);
                    var opResponse = loader.response;
                    if (opResponse.Success == 1)
                    {
                        var peso_volum = FormListView.GetItemByTag("peso_volumetrico");
                        ((Lorvara.Core.Models.LorvaraTextObject)peso_volum).Value = opResponse.peso_volumetrico + " Kg.";

                        if (priceView != null)
                        {
                            priceView.ShippingDHL = double.Parse(opResponse.costo_spedizione) / 100;
                            priceView.LoadData();
                        }

                    }
                    else
                    {
                        Prometheus.DisplayAlert(Strings.Get("Error"), opResponse.Error, Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                    }

                };

                helper.OnError += async (object sender, Exception e) =>
                {
                    await Prometheus.DisplayUnknownError(e);
                };
            }
        }

        private void AddCustomFields()
        {
            if (CurrentOrder.consegna == 1)
            {
                this.AddDestinazioneFields(true);
            }

            if (CurrentOrder.opzioni == null || CurrentOrder.opzioni.Count == 0)
            {
                return;
            }

            this.OpzioniStack.IsVisible = true;
            this.FormListView.IsVisible = true;

            this.FormListView.DefaultNecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");
            this.FormListView.ClearAll();
            this.fileFields = new List<ITaggedField>();
            this.FormListView.AddSection(global::Prometheus.FirstTheme.Resources.Strings.Get("Opzioni"));
            foreach (var missingField in CurrentOrder.opzioni)
            {
                var tag = string.Format("opzione_{0}", missingField.id);
                var required = missingField.obbligatorio == "1";
                var placeholder = missingField.opzione;
                if (missingField.selezione == "checkbox")
                {
                    missingField.selezione = "multiselect";
                }
                switch (missingField.selezione)
                {

                    case "select":
                        var optionsAndSelections = new List<KeyValuePair<string, bool>>();
                        var ValuesOrderPriceAssociation = new Dictionary<string, string>();
                        var CampiValuesAssociation = new Dictionary<string, string>();
                        var onlyProductCounter = new Dictionary<string, int>();
                        var skipRefresh = true;
                        if (missingField.valori != null && missingField.valori != null)
                        {
                            if (!string.IsNullOrWhiteSpace(this.ValoriOpzioni))
                            {
                                var valori = this.ValoriOpzioni.Split(",");
                                foreach (var id_valore in valori)
                                {
                                    if (!string.IsNullOrWhiteSpace(id_valore))
                                    {
                                        foreach (var valore in missingField.valori)
                                        {
                                            string productCounterKey = valore.Prezzo > 0 ? valore.valore + " - " + Prometheus.NumberFormat(valore.prezzo) : valore.valore;
                                            if (onlyProductCounter.ContainsKey(productCounterKey))
                                            {
                                                onlyProductCounter[productCounterKey]++;
                                                productCounterKey += " (" + onlyProductCounter[productCounterKey] + ")";
                                            }
                                            else
                                            {
                                                onlyProductCounter[productCounterKey] = 1;
                                            }

                                            if (valore.id == id_valore)
                                            {
                                                CampiLastValSelectedIdsAssociation[tag] = productCounterKey;
                                            }
                                        }
                                        onlyProductCounter = new Dictionary<string, int>();
                                    }
                                }
                            }
                            foreach (var valore in missingField.valori)
                            {
                                if (valore.Prezzo > 0 && this.priceView == null)
                                {
                                    priceView = new PrezziCarrelloView(CurrentOrder);
                                    priceView.OnUpdate += (sender1, e1) =>
                                    {
                                        BuonoSpesaDenied = (int)sender1;
                                        Refresh();
                                    };
                                }

                                string productCounterKey = valore.Prezzo > 0 ? valore.valore + " - " + Prometheus.NumberFormat(valore.prezzo) : valore.valore;
                                if (onlyProductCounter.ContainsKey(productCounterKey))
                                {
                                    onlyProductCounter[productCounterKey]++;
                                    productCounterKey += " (" + onlyProductCounter[productCounterKey] + ")";
                                }
                                else
                                {
                                    onlyProductCounter[productCounterKey] = 1;
                                }

                                if (string.IsNullOrWhiteSpace(this.ValoriOpzioni))
                                {
                                    CampiLastValSelectedIdsAssociation[tag] = "";
                                }

                                var cond = productCounterKey == CampiLastValSelectedIdsAssociation[tag];
                                optionsAndSelections.Add(new KeyValuePair<string, bool>(productCounterKey, cond));
                                skipRefresh = true;
                                ValuesOrderPriceAssociation[productCounterKey] = valore.prezzo;
                                CampiValuesAssociation[productCounterKey] = valore.id;
                                CampiOriginalValuesAssociation[productCounterKey] = valore.id; ;
                            }
                        }
                        Action<string> act1 = (newVal) =>
                        {
                            if (missingField.id == "domicilio" && !skipRefresh && newVal != this.ConsegnaSelected)
                            {
                                this.ConsegnaSelected = newVal;
                                if (newVal == "Si")
                                {
                                    this.AddDestinazioneFields(true);
                                    CurrentOrder.shipping_real = CurrentOrder.shipping;
                                    if (priceView != null)
                                    {
                                        if (CurrentOrder.vis_prezzo_nascosto)
                                        {
                                            PaymentStack.IsVisible = true;
                                        }
                                    }
                                    this.CheckMetodiPagamento(true, "1");
                                }
                                else
                                {
                                    this.AddDestinazioneFields(false);
                                    CurrentOrder.shipping_real = 0;
                                    this.CostoSpedizione = 0;
                                    if (priceView != null)
                                    {
                                        priceView.CostoSpedizione = 0;
                                        if (!CurrentOrder.vis_prezzo)
                                        {
                                            PaymentStack.IsVisible = false;
                                        }
                                    }
                                    this.CheckMetodiPagamento(true, "0");
                                    this.VisMetodiPagamento();
                                }
                            }
                            if (ValuesOrderPriceAssociation.ContainsKey(newVal) && !skipRefresh)
                            {
                                try
                                {
                                    CampiLastValSelectedIdsAssociation[tag] = newVal;
                                    if (!CampiLastValIdsAssociation.ContainsKey(tag))
                                    {
                                        CampiLastValIdsAssociation[tag] = 0;
                                    };
                                    double old_val_pagare = CampiLastValIdsAssociation[tag];
                                    var prezzo_valore = ValuesOrderPriceAssociation[newVal];
                                    if (string.IsNullOrWhiteSpace(prezzo_valore))
                                    {
                                        prezzo_valore = "0";
                                    }
                                    double new_val_pagare = double.Parse(prezzo_valore.Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                                    if (priceView != null)
                                    {
                                        priceView.PrezzoAggiuntivo -= old_val_pagare;
                                        priceView.PrezzoAggiuntivo += new_val_pagare;
                                        CurrentOrder.totale_dapagare_netto_agg -= old_val_pagare;
                                        CurrentOrder.totale_dapagare_netto_agg += new_val_pagare;
                                        if (missingField.id != "domicilio")
                                        {
                                            CurrentOrder.totale_coupon -= old_val_pagare;
                                            CurrentOrder.totale_coupon += new_val_pagare;
                                        }
                                        priceView.LoadData();
                                    }
                                    CampiLastValIdsAssociation[tag] = new_val_pagare;
                                }
                                catch (Exception e2)
                                {
                                    Prometheus.DisplayUnknownError(e2);

                                }
                            }
                            skipRefresh = false;
                        };
                        this.FormListView.AddSelectField(tag, placeholder, optionsAndSelections, required, act1, false);
                        if (!string.IsNullOrWhiteSpace(this.ValoriOpzioni) && CampiLastValSelectedIdsAssociation.ContainsKey(tag))
                        {
                            act1.Invoke(CampiLastValSelectedIdsAssociation[tag]);
                        }
                        break;

                    case "multiselect":
                        var MultioptionsAndSelections = new List<KeyValuePair<string, bool>>();
                        var MultiValuesOrderPriceAssociation = new Dictionary<string, string>();
                        var MultiCampiValuesAssociation = new Dictionary<string, string>();
                        var multiOnlyProductCounter = new Dictionary<string, int>();
                        var multiSkipRefresh = true;
                        if (missingField.valori != null && missingField.valori != null)
                        {
                            if (!string.IsNullOrWhiteSpace(this.ValoriOpzioni))
                            {
                                var valuesIds = new List<string>();
                                string[] valori = this.ValoriOpzioni.Split(",");
                                foreach (var id_valore in valori)
                                {
                                    if (!string.IsNullOrWhiteSpace(id_valore))
                                    {
                                        foreach (var valore in missingField.valori)
                                        {
                                            string productCounterKey = valore.Prezzo > 0 ? valore.valore + " - " + Prometheus.NumberFormat(valore.prezzo) : valore.valore;
                                            if (multiOnlyProductCounter.ContainsKey(productCounterKey))
                                            {
                                                multiOnlyProductCounter[productCounterKey]++;
                                                productCounterKey += " (" + multiOnlyProductCounter[productCounterKey] + ")";
                                            }
                                            else
                                            {
                                                multiOnlyProductCounter[productCounterKey] = 1;
                                            }

                                            if (valore.id == id_valore)
                                            {
                                                valuesIds.Add(productCounterKey);
                                            }
                                        }
                                        multiOnlyProductCounter = new Dictionary<string, int>();
                                    }
                                }
                                CampiLastValSelectedIdsAssociation[tag] = string.Join(", ", valuesIds);
                            }
                            foreach (var valore in missingField.valori)
                            {
                                if (valore.Prezzo > 0 && this.priceView == null)
                                {
                                    priceView = new PrezziCarrelloView(CurrentOrder);
                                    priceView.OnUpdate += (sender1, e1) =>
                                    {
                                        BuonoSpesaDenied = (int)sender1;
                                        Refresh();
                                    };
                                }

                                string productCounterKey = valore.Prezzo > 0 ? valore.valore + " - " + Prometheus.NumberFormat(valore.prezzo) : valore.valore;
                                if (multiOnlyProductCounter.ContainsKey(productCounterKey))
                                {
                                    multiOnlyProductCounter[productCounterKey]++;
                                    productCounterKey += " (" + multiOnlyProductCounter[productCounterKey] + ")";
                                }
                                else
                                {
                                    multiOnlyProductCounter[productCounterKey] = 1;
                                }

                                if (string.IsNullOrWhiteSpace(this.ValoriOpzioni))
                                {
                                    CampiLastValSelectedIdsAssociation[tag] = "";
                                }

                                var actualSelections = CampiLastValSelectedIdsAssociation[tag].Split(", ");
                                var cond = false;
                                foreach (var actualSelection in actualSelections)
                                {
                                    cond |= productCounterKey == actualSelection;
                                }
                                MultioptionsAndSelections.Add(new KeyValuePair<string, bool>(productCounterKey, cond));
                                multiSkipRefresh = true;
                                MultiValuesOrderPriceAssociation[productCounterKey] = valore.prezzo;
                                MultiCampiValuesAssociation[productCounterKey] = valore.id;
                                CampiOriginalValuesAssociation[productCounterKey] = valore.id; ;
                            }
                        }
                        Action<string> MultiAct1 = (newVal) =>
                        {
                            if (!multiSkipRefresh)
                            {
                                try
                                {
                                    CampiLastValSelectedIdsAssociation[tag] = newVal;
                                    if (!CampiLastValIdsAssociation.ContainsKey(tag))
                                    {
                                        CampiLastValIdsAssociation[tag] = 0;
                                    }
                                    double old_val_pagare = CampiLastValIdsAssociation[tag];
                                    string[] new_selected_keys = CampiLastValSelectedIdsAssociation[tag].Split(", ");
                                    double new_val_pagare = 0;
                                    foreach (var item_2 in new_selected_keys)
                                    {
                                        if (MultiValuesOrderPriceAssociation.ContainsKey(item_2))
                                        {
                                            if (string.IsNullOrWhiteSpace(MultiValuesOrderPriceAssociation[item_2]))
                                            {
                                                MultiValuesOrderPriceAssociation[item_2] = "0";
                                            }
                                            new_val_pagare += double.Parse(MultiValuesOrderPriceAssociation[item_2].Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                                        }
                                    }
                                    if (priceView != null)
                                    {
                                        priceView.PrezzoAggiuntivo -= old_val_pagare;
                                        priceView.PrezzoAggiuntivo += new_val_pagare;
                                        CurrentOrder.totale_dapagare_netto_agg -= old_val_pagare;
                                        CurrentOrder.totale_dapagare_netto_agg += new_val_pagare;
                                        if (missingField.id != "domicilio")
                                        {
                                            CurrentOrder.totale_coupon -= old_val_pagare;
                                            CurrentOrder.totale_coupon += new_val_pagare;
                                        }
                                        priceView.LoadData();
                                    }
                                    CampiLastValIdsAssociation[tag] = new_val_pagare;

                                }
                                catch (Exception e2)
                                {
                                    Prometheus.DisplayUnknownError(e2);
                                }
                            }
                            multiSkipRefresh = false;
                        };
                        this.FormListView.AddMultiSelectField(tag, placeholder, MultioptionsAndSelections, required, MultiAct1, false);
                        if (!string.IsNullOrWhiteSpace(this.ValoriOpzioni) && CampiLastValSelectedIdsAssociation.ContainsKey(tag))
                        {
                            MultiAct1.Invoke(CampiLastValSelectedIdsAssociation[tag]);
                        }
                        CampiLastValSelectedIdsAssociation[tag] = "";
                        break;
                }
            }

            this.ValoriOpzioni = null;
            this.FormListView.ReloadListView();
            this.FormListView.HeightRequest = CurrentOrder.opzioni_height;
        }

        //variabili per indirizzo spedizione
        public string id_stato_consegna { get; set; }
        public string id_provincia_consegna { get; set; }
        public string id_comune_consegna { get; set; }
        public string id_cap_consegna { get; set; }
        public string id_stato_consegna_prec { get; set; }
        public string id_provincia_consegna_prec { get; set; }
        public string id_comune_consegna_prec { get; set; }
        public string id_cap_consegna_prec { get; set; }
        private void AddDestinazioneFields(bool show)
        {
            if (!show)
            {
                if (priceView != null)
                {
                    priceView.Domicilio = false;
                    priceView.LoadData();
                }
                DisclaimerStack.IsVisible = false;
                OpzioniDestinazioneStack.IsVisible = false;
                DestinazioneListView.IsVisible = false;
                ConsegnaDomicilio = false;
                return;
            }
            else
            {
                if (priceView != null)
                {
                    priceView.Domicilio = true;
                    priceView.LoadData();
                }
                if (CurrentOrder.opzioni_destinazione == null || CurrentOrder.opzioni_destinazione.Count == 0)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(CurrentOrder.consegna_disclaimer))
                {
                    DisclaimerStack.IsVisible = true;
                    DisclaimerLabel.Text = CurrentOrder.consegna_disclaimer;
                }
                else
                {
                    DisclaimerStack.IsVisible = false;
                }

                this.OpzioniDestinazioneStack.IsVisible = true;
                ConsegnaDomicilio = true;
                this.DestinazioneListView.IsVisible = true;

                this.DestinazioneListView.DefaultNecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");
                this.DestinazioneListView.ClearAll();
                this.fileFields = new List<ITaggedField>();
                this.DestinazioneListView.AddSection(global::Prometheus.Resources.Strings.Get("IndirizzodiConsegna"));
                var current_index = 0;
                foreach (var missingField in CurrentOrder.opzioni_destinazione)
                {
                    var tag = string.Format("opzione_{0}", missingField.id);
                    var required = missingField.obbligatorio == "1";
                    var placeholder = missingField.opzione;
                    if (missingField.id == "id_stato_consegna")
                    {
                        id_stato_consegna = missingField.valore_id;
                        id_stato_consegna_prec = missingField.valore_id;
                    }
                    if (missingField.id == "id_provincia_consegna")
                    {
                        indice_province = current_index;
                        id_provincia_consegna = missingField.valore_id;
                        id_provincia_consegna_prec = missingField.valore_id;
                    }
                    if (missingField.id == "id_comune_consegna")
                    {
                        indice_comuni = current_index;
                        id_comune_consegna = missingField.valore_id;
                        id_comune_consegna_prec = missingField.valore_id;
                    }
                    if (missingField.id == "id_cap_consegna")
                    {
                        indice_cap = current_index;
                        id_cap_consegna = missingField.valore_id;
                        id_cap_consegna_prec = missingField.valore_id;
                    }
                    string val_textfield = "";
                    if (this.DestinazioneTextfieldValues == null)
                    {
                        this.DestinazioneTextfieldValues = new Dictionary<string, string>();
                    }
                    if (!this.DestinazioneTextfieldValues.ContainsKey(tag) || (string.IsNullOrWhiteSpace(this.DestinazioneTextfieldValues[tag])))
                    {
                        this.DestinazioneTextfieldValues[tag] = missingField.valore;
                    }
                    val_textfield = this.DestinazioneTextfieldValues[tag];

                    switch (missingField.selezione)
                    {
                        case "text":
                            if (!string.IsNullOrWhiteSpace(missingField.campo_logico) && missingField.campo_logico == "indirizzo")
                            {
                                var newView = new LorvaraCustomViewObject()
                                {
                                    Value = val_textfield,
                                    Tag = tag,
                                    Text = placeholder,
                                    IsNecessary = required,
                                    NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired")
                                };

                                newView.CustomView = new LorvaraIndirizzoView(newView);
                                DestinazioneListView.AddToForm(newView);
                                break;
                            }
                            this.DestinazioneListView.AddTextRow(tag, placeholder, val_textfield, required, true, false);
                            break;

                        case "select":

                            var destinazioneOptionsAndSelections = new List<KeyValuePair<string, bool>>();
                            var skipRefreshDest = true;
                            if (missingField.valori != null && missingField.valori != null)
                            {
                                foreach (var valore in missingField.valori)
                                {
                                    if (valore.Prezzo > 0 && this.priceView == null)
                                    {
                                        priceView = new PrezziCarrelloView(CurrentOrder);
                                        priceView.OnUpdate += (sender1, e1) =>
                                        {
                                            BuonoSpesaDenied = (int)sender1;
                                            Refresh();
                                        };
                                    }

                                    string productCounterKey = valore.valore;
                                    if (string.IsNullOrWhiteSpace(this.ValoriOpzioni))
                                    {
                                        CampiLastValSelectedIdsAssociation[tag] = "";
                                    }
                                    ValuesOrderImportoZeroDestAssociation[productCounterKey] = valore.importo_zero;
                                    ValuesOrderPriceDestAssociation[productCounterKey] = valore.prezzo;
                                    ValuesOrderIdsDestAssociation[productCounterKey + missingField.id] = valore.id;
                                    CampiOriginalValuesAssociation[productCounterKey + missingField.id] = valore.id; ;
                                    if (missingField.id == "id_provincia_consegna" && id_stato_consegna != valore.id_root)
                                    {

                                    }
                                    else
                                    if (missingField.id == "id_comune_consegna" && id_provincia_consegna != valore.id_root)
                                    {

                                    }
                                    else
                                    if (missingField.id == "id_cap_consegna" && id_comune_consegna != valore.id_root)
                                    {

                                    }
                                    else
                                    {
                                        var cond = productCounterKey == val_textfield;
                                        destinazioneOptionsAndSelections.Add(new KeyValuePair<string, bool>(productCounterKey, cond));
                                    }
                                }
                            }
                            Action<string> act11 = (newVal) =>
                            {
                                if (ValuesOrderPriceDestAssociation.ContainsKey(newVal) && !skipRefreshDest)
                                {
                                    try
                                    {
                                        CampiLastValSelectedIdsAssociation[tag] = newVal;
                                        if (!CampiLastValIdsAssociation.ContainsKey(tag))
                                        {
                                            CampiLastValIdsAssociation[tag] = 0;
                                        };
                                        double old_val_spedizione = 0;
                                        if (priceView != null)
                                        {
                                            old_val_spedizione = (double)priceView.CostoSpedizione;
                                        };
                                        var valore_id = ValuesOrderIdsDestAssociation[newVal + missingField.id];
                                        if (missingField.id == "id_stato_consegna")
                                        {
                                            id_stato_consegna = valore_id;
                                            if (id_stato_consegna != id_stato_consegna_prec)
                                            {
                                                id_provincia_consegna = null;
                                                id_provincia_consegna_prec = null;
                                                id_comune_consegna = null;
                                                id_comune_consegna_prec = null;
                                                id_cap_consegna = null;
                                                id_cap_consegna_prec = null;
                                                RefreshDestinazione();
                                                id_stato_consegna_prec = id_stato_consegna;
                                                ImportoZeroStack.IsVisible = false;
                                            }
                                        }
                                        else
                                        if (missingField.id == "id_provincia_consegna")
                                        {
                                            id_provincia_consegna = valore_id;
                                            if (id_provincia_consegna != id_provincia_consegna_prec)
                                            {
                                                id_comune_consegna = null;
                                                id_comune_consegna_prec = null;
                                                id_cap_consegna = null;
                                                id_cap_consegna_prec = null;
                                                RefreshDestinazione();
                                                id_provincia_consegna_prec = id_provincia_consegna;
                                                ImportoZeroStack.IsVisible = false;
                                            }

                                        }
                                        else
                                        if (missingField.id == "id_comune_consegna")
                                        {
                                            id_comune_consegna = valore_id;
                                            if (id_comune_consegna != id_comune_consegna_prec)
                                            {
                                                id_cap_consegna = null;
                                                id_cap_consegna_prec = null;
                                                RefreshDestinazione();
                                                id_comune_consegna_prec = id_comune_consegna;
                                                ImportoZeroStack.IsVisible = false;
                                            }
                                        }
                                        else
                                        if (missingField.id == "id_cap_consegna")
                                        {
                                            id_cap_consegna = valore_id;
                                            this.DestinazioneTextfieldValues = this.DestinazioneListView.GetAllValues();

                                            double importoZero = double.Parse(ValuesOrderImportoZeroDestAssociation[newVal].Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                                            if (importoZero > 0)
                                            {
                                                ImportoZeroStack.IsVisible = true;
                                                ImportoZeroLabel.Text = "Se fai un acquisto di almeno " + Prometheus.NumberFormat(importoZero) + " le spese di spedizione sono gratuite";
                                            }
                                            else
                                            {
                                                ImportoZeroStack.IsVisible = false;
                                            }
                                        }
                                        var valore_prezzo = ValuesOrderPriceDestAssociation[newVal];
                                        if (string.IsNullOrWhiteSpace(valore_prezzo))
                                        {
                                            valore_prezzo = "0";
                                        }
                                        var new_val_spedizione = double.Parse(valore_prezzo.Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                                        CostoSpedizione = new_val_spedizione;
                                        if (priceView != null)
                                        {
                                            priceView.ImportoZero = double.Parse(ValuesOrderImportoZeroDestAssociation[newVal].Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                                            priceView.CostoSpedizione -= old_val_spedizione;
                                            priceView.CostoSpedizione += new_val_spedizione;
                                            CurrentOrder.totale_dapagare_netto_agg -= old_val_spedizione;
                                            CurrentOrder.totale_dapagare_netto_agg += new_val_spedizione;
                                            priceView.LoadData();
                                            VisMetodiPagamento();
                                        }
                                        CampiLastValIdsAssociation[tag] = new_val_spedizione;
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                                skipRefreshDest = false;
                            };
                            this.DestinazioneListView.AddSelectField(tag, placeholder, destinazioneOptionsAndSelections, required, act11);
                            var relatedItem = DestinazioneListView.GetItemByTag(tag);
                            if (Configs.ShowPreferenceConsegna)
                            {
                                relatedItem.IsEnabled = false;
                            }
                            if (CampiLastValSelectedIdsAssociation.ContainsKey(tag))
                            {
                                skipRefreshDest = false;
                                act11.Invoke(CampiLastValSelectedIdsAssociation[tag]);
                            }
                            break;
                    }
                    current_index++;
                }

                this.ValoriOpzioni = null;
                this.DestinazioneListView.ReloadListView();
                this.DestinazioneListView.HeightRequest = CurrentOrder.opzioni_height_destinazione;
            }

        }
        public void VisMetodiPagamento()
        {
            if (PaymentRadioView == null)
            {
                return;
            }
            if (CurrentOrder.vis_prezzo || (CurrentOrder.shipping_real + priceView.CostoSpedizione) > 0)
            {
                PaymentRadioView.IsVisible = true;
                SceltaPagamento = true;
            }
            else
            {
                PaymentRadioView.IsVisible = false;
                SceltaPagamento = false;
            }
        }
        public void RefreshDestinazione()
        {
            this.DestinazioneTextfieldValues = this.DestinazioneListView.GetAllValues();
            var myParams = new Dictionary<string, string>();
            myParams["destinatario_consegna"] = this.DestinazioneTextfieldValues["opzione_destinatario_consegna"];
            myParams["indirizzo_consegna"] = this.DestinazioneTextfieldValues["opzione_indirizzo_consegna"];
            myParams["note"] = this.DestinazioneTextfieldValues["opzione_note_consegna"];
            myParams["id_stato_consegna"] = this.id_stato_consegna;
            myParams["id_provincia_consegna"] = this.id_provincia_consegna;
            myParams["id_comune_consegna"] = this.id_comune_consegna;
            myParams["id_cap_consegna"] = this.id_cap_consegna;
            myParams["id_opzioni_consegna"] = CurrentOrder.opzioni_consegna.id;
            myParams["costo_spedizione_peso"] = CurrentOrder.costo_spedizione_peso;
            if (!string.IsNullOrWhiteSpace(SelectedActivityId))
            {
                myParams["selected_activity_id"] = this.SelectedActivityId;
            }

            var helper = new HttpHelper();
            helper.Post<DestinazioneHttpResponse>("api_destinazione.php", myParams);

            helper.OnResult += async (object sender, EventArgs e) =>
            {
                var loginArgs = ((Valsaria.Utils.HttpHelperEventArgs<DestinazioneHttpResponse>)e);
                var response = loginArgs.response;
                if (response.Success == 1)
                {
                    CurrentOrder.opzioni_destinazione = response.opzioni_destinazione;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.AddDestinazioneFields(false);
                        this.AddDestinazioneFields(true);
                    });
                }
                else
                {
                    await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                    if (response.ErrorCode == "need_refresh")
                    {
                        await Task.Delay(200);
                        Refresh();
                    }
                }
            };

            helper.OnError += async (object sender, Exception e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        public void ricaricaProvince()
        {
            this.DestinazioneTextfieldValues = this.DestinazioneListView.GetAllValues();
            this.AddDestinazioneFields(false);
            this.AddDestinazioneFields(true);
        }

        public void ricaricaComuni()
        {
        }

        public bool PaymentMethodSelected
        {
            get
            {
                if (PaymentRadioView == null)
                {
                    return true;
                }
                else
                {
                    return PaymentRadioView.IsValueValid();
                }
            }
        }

        public bool IsAdmin
        {
            get
            {
                return !String.IsNullOrWhiteSpace(SelectedCustomerId);
            }
        }

        public PaymentMethod SelectedPaymentMethod { get; set; }

        void OpenPaybond(object sender, EventArgs e)
        {
            var popup = new global::Prometheus.Popups.CouponPopUp(CurrentOrder.id, CurrentOrder.totale_coupon.ToString(), CurrentOrder.image_paybond, "check_paybond").GetThemedPopup();
            popup.isBlocking = false;
            ((IPopupHelper)Application.Current).RegisterPopup(popup);
            popup.OnDismiss += (s, a) =>
            {
                var pp_uuid = popup.UUID.Split(new[] { "%" }, StringSplitOptions.None);
                if (pp_uuid.Length > 1)
                {
                    if (pp_uuid[1] != "0")
                    {
                        CurrentOrder.sconto_paybond = Double.Parse(pp_uuid[1].Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                    CurrentOrder.paybond = pp_uuid[0];
                }
                else
                {
                    CurrentOrder.sconto_paybond = 0;
                    CurrentOrder.paybond = "";
                }
                if (priceView != null)
                {
                    priceView.LoadData();
                }
                if (!string.IsNullOrWhiteSpace(CurrentOrder.paybond))
                {
                    PaybondStack.IsVisible = true;
                    PaybondLabel.IsVisible = true;
                    PaybondLabel.Text = "Paybond Coupon: " + CurrentOrder.paybond;
                    PaybondButton.IsVisible = false;
                }
                else
                {
                    PaybondStack.IsVisible = true;
                    PaybondButton.IsVisible = true;
                    PaybondLabel.IsVisible = false;
                }
            };
        }

        void OpenCoupon(object sender, EventArgs e)
        {
            var popup = new global::Prometheus.Popups.CouponPopUp(CurrentOrder.id, CurrentOrder.totale_coupon.ToString(), CurrentOrder.image_coupon, "check_coupon").GetThemedPopup();
            popup.isBlocking = false;
            ((IPopupHelper)Application.Current).RegisterPopup(popup);
            popup.OnDismiss += (s, a) =>
            {
                var pp_uuid = popup.UUID.Split(new[] { "%" }, StringSplitOptions.None);
                if (pp_uuid.Length > 2)
                {
                    if (pp_uuid[1] != "0")
                    {
                        CurrentOrder.sconto_coupon = int.Parse(pp_uuid[1]);
                    }
                    if (pp_uuid[2] != "0")
                    {
                        CurrentOrder.importo_coupon = Double.Parse(pp_uuid[2].Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                    CurrentOrder.coupon = pp_uuid[0];
                }
                else
                {
                    CurrentOrder.sconto_coupon = 0;
                    CurrentOrder.importo_coupon = 0;
                    CurrentOrder.coupon = "";
                }
                if (priceView != null)
                {
                    priceView.LoadData();
                }
                if (!string.IsNullOrWhiteSpace(CurrentOrder.coupon))
                {
                    CouponStack.IsVisible = true;
                    CouponLabel.IsVisible = true;
                    CouponLabel.Text = "Codice Coupon: " + CurrentOrder.coupon;
                    CouponButton.IsVisible = false;
                }
                else
                {
                    CouponStack.IsVisible = true;
                    CouponButton.IsVisible = true;
                    CouponLabel.IsVisible = false;
                }
            };
        }

        async void CloseCart()
        {
            await Prometheus.DisplayAlert("Il carrello vuoto", "Continua la navigazione", "Chiudi", Valsaria.Utils.AlertKind.Generic);
            if (isModal)
            {
                ControllerPage.ResetCustomControllerPage();
                await ControllerPage.CloseModalPage();
            }
            else
            {
                ControllerPage.PopBack();
            }
        }

        void LoadView()
        {
            this.ProdStack.Children.Clear();
            this.PaymentStack.Children.Clear();
            this.BannerStack.Children.Clear();
            _selectedProds = new List<PrenotazioneProdottoView>();
            if (CurrentOrder == null || CurrentOrder.prodotti == null || CurrentOrder.portate == null)
            {
                this.CloseCart();
                return;
            }
            this.SubmitButton.IsVisible = true;

            this.HideCourtesyMessage();
            if (CurrentOrder.portate != null && CurrentOrder.portate.Count > 0)
            {
                foreach (var portata in CurrentOrder.portate)
                {
                    var portataView = new PortataView(portata);
                    if ((portata.products != null && portata.products.Count > 0) || (portata.products_other != null && portata.products_other.Count > 0))
                    {
                        ProdStack.Children.Add(portataView);
                    }
                    if (portata.products != null && portata.products.Count > 0)
                    {
                        string prodottoID_tmp = "";
                        foreach (ProdottoPrenotazione p in portata.products)
                        {
                            if (prodottoID_tmp != "")
                            {
                                if (prodottoID_tmp != p.id_prenotazione)
                                {
                                    var separator = new OtherProductsView(null, "ALTRI AL TUO TAVOLO - " + p.nome_al_tavolo);
                                    ProdStack.Children.Add(separator);
                                }
                            }
                            prodottoID_tmp = p.id_prenotazione;
                            var view = GetProdPrenView(p, p.is_editable);
                            ProdStack.Children.Add(view);
                            _selectedProds.Add(view);
                        }
                    }
                    if ((CurrentOrder.da_confermare) && (portata.products_other != null && portata.products_other.Count > 0))
                    {
                        var otherProducts = new OtherProductsView(portata.products_other);
                        ProdStack.Children.Add(otherProducts);
                    }
                }
            }
            else
            {
                foreach (ProdottoPrenotazione prod in CurrentOrder.prodotti)
                {
                    prod.is_prodotto_box = false;
                    var view = GetProdPrenView(prod);
                    ProdStack.Children.Add(view);
                    _selectedProds.Add(view);
                    if (prod.prodotti_box != null && prod.prodotti_box.Count > 0)
                    {
                        foreach (ProdottoPrenotazione prodOpt in prod.prodotti_box)
                        {
                            prodOpt.is_prodotto_box = true;
                            var viewBox = GetProdPrenView(prodOpt);
                            ProdStack.Children.Add(viewBox);
                        }
                    }
                    var grayLine = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5 };
                    ProdStack.Children.Add(grayLine);
                }
            }

            if (CurrentOrder.vis_prezzo || CurrentOrder.vis_prezzo_nascosto)
            {
                priceView = new PrezziCarrelloView(CurrentOrder);
                priceView.OnUpdate += (sender1, e1) =>
                {
                    BuonoSpesaDenied = (int)sender1;
                    Refresh();
                };
                PaymentStack.Children.Add(priceView);
                PaymentStack.IsVisible = CurrentOrder.vis_prezzo;
            }

            this.OpzioniStack.IsVisible = false;
            this.FormListView.IsVisible = false;

            if (this.Confirming)
            {
                CurrentOrder.shipping_real = CurrentOrder.shipping;
                if (CurrentOrder.vis_prezzo)
                {
                    if (!CurrentOrder.da_confermare || string.IsNullOrEmpty(CurrentOrder.sessione_tavolo))
                    {
                        if (!string.IsNullOrWhiteSpace(CurrentOrder.coupon))
                        {
                            CouponStack.IsVisible = true;
                            CouponLabel.IsVisible = true;
                            CouponLabel.Text = "Codice Coupon: " + CurrentOrder.coupon;
                            CouponButton.IsVisible = false;
                        }
                        else
                        if (CurrentOrder.vis_coupon)
                        {
                            CouponStack.IsVisible = true;
                            CouponButton.IsVisible = true;
                            CouponLabel.IsVisible = false;
                        }
                        if (!string.IsNullOrWhiteSpace(CurrentOrder.paybond))
                        {
                            PaybondStack.IsVisible = true;
                            PaybondLabel.IsVisible = true;
                            PaybondLabel.Text = "Paybond Coupon: " + CurrentOrder.paybond;
                            PaybondButton.IsVisible = false;
                        }
                        else
                        if (CurrentOrder.vis_paybond)
                        {
                            PaybondStack.IsVisible = true;
                            PaybondButton.IsVisible = true;
                            PaybondLabel.IsVisible = false;
                        }
                    }
                }
                AddCustomFields();
            }

            //metodi di pagamento se sono nel tavolo e sto modificando il carrello!
            bool paymentViewLoaded = false;
            if (CurrentOrder.da_confermare && !string.IsNullOrEmpty(CurrentOrder.sessione_tavolo) && CurrentOrder.metodi_pagamento != null && CurrentOrder.metodi_pagamento.Count > 0 && !string.IsNullOrWhiteSpace(CurrentOrder.metodi_pagamento[0].Method))
            {
                if (CurrentOrder.vis_prezzo || CurrentOrder.vis_prezzo_nascosto)
                {
                    var paymentMethodsPopulated = new StackLayout()
                    {
                        BackgroundColor = Color.White,
                        Padding = new Thickness(10)
                    };
                    PaymentStack.Children.Add(new Label()
                    {
                        BackgroundColor = Color.White,
                        Text = "Metodi di pagamento",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.End,
                        Padding = new Thickness(10),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 18
                    });
                    foreach (PaymentMethod pag in CurrentOrder.metodi_pagamento)
                    {
                        if (pag.consegna == pag.ritiro_in_sede)
                        {
                            paymentMethodsPopulated.Children.Add(new Label()
                            {
                                Text = pag.Method,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.End,
                            });
                            if (pag.Ecommerce == "1")
                            {
                                var paymentStack_2 = Prometheus.GetCardsPreview(pag.Gateway);
                                paymentStack_2.HorizontalOptions = LayoutOptions.End;
                                paymentMethodsPopulated.Children.Add(paymentStack_2);
                            }
                        }
                    }
                    PaymentStack.Children.Add(paymentMethodsPopulated);
                    paymentViewLoaded = true;
                }
            }
            else if ((CurrentOrder.metodi_pagamento != null) && (CurrentOrder.metodi_pagamento.Count > 0) && (!string.IsNullOrWhiteSpace(CurrentOrder.metodi_pagamento[0].Method)))
            {
                if (CurrentOrder.vis_prezzo || CurrentOrder.vis_prezzo_nascosto)
                {
                    var paymentMethods = new List<KeyValuePair<string, View>>();
                    PaymentDictionary = new Dictionary<string, PaymentMethod>();
                    PaymentCaratt = new List<PaymentCaratteristiche>();
                    var paymentTitle = new Label()
                    {
                        Text = "Come vuoi pagare?",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Padding = new Thickness(10),
                        BackgroundColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 18
                    };
                    PaymentStack.Children.Add(paymentTitle);
                    foreach (PaymentMethod pag in CurrentOrder.metodi_pagamento)
                    {
                        var pagView = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(10)
                        };
                        var pagText = pag.Method;
                        if (pag.Ecommerce == "1")
                        {
                            pagView.Children.Add(Prometheus.GetCardsPreview(pag.Gateway));
                            pagView.Margin = new Thickness(10, 10, 10, 10);
                            if (pag.Gateway != pag.Method)
                            {
                                pagText = pagText + " - " + pag.Gateway;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(pag.Effort))
                        {
                            if (pag.Effort != "0" && pag.Effort != "0.00")
                            {
                                pagText = pagText + " - (sovrapprezzo di " + Prometheus.NumberFormat(pag.Effort) + ")";
                            }
                        }
                        if (pagView.Children.Count == 0)
                        {
                            pagView = null;
                        }
                        var c1 = new KeyValuePair<string, View>(pagText, pagView);
                        paymentMethods.Add(c1);
                        PaymentDictionary[pagText] = pag;
                        PaymentCaratt.Add(new PaymentCaratteristiche() { id = pag.Id, consegna = pag.consegna, ritiro_in_sede = pag.ritiro_in_sede, checkin = pag.checkin });
                    }
                    this.PaymentRadioView = new Valsaria.UI.Widgets.RadioButtonView(paymentMethods);
                    PaymentRadioView.ValueChanged += (sender, args) =>
                    {
                        if (PaymentRadioView.GetValueSelected() == null)
                        {
                            this.SelectedPaymentMethod = null;
                            ImpostaCostoPagamento();
                        }
                        else
                        {
                            if (PaymentDictionary != null && PaymentDictionary.ContainsKey(PaymentRadioView.GetValueSelected()))
                            {
                                this.SelectedPaymentMethod = PaymentDictionary[PaymentRadioView.GetValueSelected()];
                                HandlePaymentMethodChanged();
                            }
                        }
                    };
                    if (paymentMethods != null && paymentMethods.Count > 0 && CurrentOrder.pagamento_selezionato != null)
                    {
                        var txtpag = CurrentOrder.pagamento_selezionato.Method;
                        if (CurrentOrder.pagamento_selezionato.Ecommerce == "1")
                        {
                            if (CurrentOrder.pagamento_selezionato.Gateway != CurrentOrder.pagamento_selezionato.Method)
                            {
                                txtpag = txtpag + " - " + CurrentOrder.pagamento_selezionato.Gateway;
                            }
                        }
                        PaymentRadioView.Select(txtpag);
                    }
                    PaymentStack.Children.Add(PaymentRadioView);
                    PaymentStack.IsVisible = CurrentOrder.vis_prezzo;
                    if (CurrentOrder.valore_buono_spesa >= CurrentOrder.totale_dapagare_netto)
                    {
                        //nascondo la scelta dei metodi di pagamento
                        paymentTitle.IsVisible = false;
                        PaymentRadioView.IsVisible = false;
                        SceltaPagamento = false;
                    }
                    CheckConsegna(true);
                    paymentViewLoaded = true;
                }
            }
            if (!paymentViewLoaded)
            {
                this.HandlePaymentMethodChanged();
            }

            if (BannerList != null && BannerList.Count > 0)
            {
                this.BannerStack.IsVisible = true;
                foreach (var item in BannerList)
                {
                    var en = new Xamarin.Forms.Image()
                    {
                        Source = item.path,
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 250,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(0, 10, 0, 10)
                    };
                    en.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command((sender) =>
                        {
                            ((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl("/banner/" + item.id);
                        }),
                    });
                    BannerStack.Children.Add(en);
                }
            }

            //PULSANTI DI CONFERMA
            if (this.Confirming)
            {
                this.ButtonStack.Children.Clear();
                Product.Core.ConfirmDeleteButtonsView confirmField;

                PrivacyField.IsVisible = string.IsNullOrWhiteSpace(SelectedCustomerId);
                PrivacyField.PrivacyAccepted = !string.IsNullOrWhiteSpace(SelectedCustomerId);
                if (string.IsNullOrWhiteSpace(SelectedCustomerId) && !CurrentOrder.da_confermare)
                {
                    this.PrivacyField.IsVisible = false;
                    this.PrivacyField.PrivacyAccepted = true;
                    confirmField = new Product.Core.ConfirmDeleteButtonsView("Indietro", "Check-out");
                }
                else
                {
                    confirmField = new Product.Core.ConfirmDeleteButtonsView("Indietro", "Conferma e invia");
                }
                confirmField.Confirm += (sender, e) => { this.PerformConfirmOrder(CurrentOrder); };

                confirmField.Delete += (sender, e) =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                };

                this.ButtonStack.Children.Add(confirmField);
            }

            this.NotifyField.IsVisible = CurrentOrder.show_notify_checkbox;
            this.NotifyField.IsToggled = CurrentOrder.notifica_prezzo_changed == "1";
            if (!this._notifyHandlerAdded)
            {
            this._notifyHandlerAdded = true;
            NotifyField.Toggled += (object sender, ToggledEventArgs args) =>
            {
                if (this._skipUpdate)
                {
                    this._skipUpdate = !this._skipUpdate;
                    return;
                }
                if (Configs.IsUserLogged)
                {
                    NotifyField.SwitchIsEnabled = false;
                    NotifyValueChanged(args.Value);
                }
                else
                {
                    GenericHelpers.CheckLogin(
                        loginDone: () =>
                        {
                            this._requestedNotValue = args.Value ? "1" : "0";
                            Refresh();
                        },
                        force: true,
                        onCancel: () =>
                        {
                            this._skipUpdate = true;
                            NotifyField.IsToggled = !args.Value;
                        });
                }
            };
            }
            if (!string.IsNullOrWhiteSpace(this._requestedNotValue))
            {
                if (this._requestedNotValue == "1" || this._requestedNotValue == "0")
                {
                    bool add = this._requestedNotValue == "1";
                    this.NotifyField.IsToggled = add;
                }
            }
            this._requestedNotValue = null;
        }

        private string _requestedNotValue = null;
        private bool _skipUpdate = false;
        private bool _notifyHandlerAdded = false;

        void NotifyValueChanged(bool newVal)
        {
            var getParams = new Dictionary<string, string>();
            getParams["id_prenotazione"] = CurrentOrder.id;
            getParams["value"] = (newVal ? "1" : "0");

            var myParams = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(SelectedActivityId))
            {
                myParams["selected_activity_id"] = this.SelectedActivityId;
            }
            if (!string.IsNullOrWhiteSpace(SelectedCustomerId))
            {
                myParams["selected_customer_id"] = this.SelectedCustomerId;
            }
            myParams["action"] = "notify_price_changed";
            var helper = new HttpHelper();
            helper.Post<Valsaria.Utils.HttpResponse>("api_carrello_v3.php", myParams, getParams);
            helper.OnResult += async (object sender, EventArgs e) =>
            {
                var loginArgs = ((Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e);
                var response = loginArgs.response;
                if (response.Success != 1)
                {
                    await Prometheus.DisplayError(response.Error);
                    this._skipUpdate = true;
                    this.NotifyField.IsToggled = !newVal;
                }
                NotifyField.SwitchIsEnabled = true;
            };

            helper.OnError += async (object sender, Exception e) =>
            {
                await Prometheus.DisplayUnknownError(e);
                this._skipUpdate = true;
                this.NotifyField.IsToggled = !newVal;
                NotifyField.SwitchIsEnabled = true;
            };
        }

        private void ImpostaCostoPagamento()
        {
            if (this.priceView != null)
            {
                if (this.SelectedPaymentMethod == null)
                {
                    if (this.priceView.CostoMetodo != null)
                    {
                        this.priceView.VariazioneMetodo = -double.Parse(this.priceView.CostoMetodo, CultureInfo.InvariantCulture) + this.priceView.VariazioneMetodo;
                    }
                    this.priceView.Metodo = null;
                    this.priceView.CostoMetodo = "0";
                }
                else
                {
                    if (this.SelectedPaymentMethod.Effort == null)
                    {
                        this.priceView.VariazioneMetodo = -double.Parse(this.priceView.CostoMetodo, CultureInfo.InvariantCulture) + this.priceView.VariazioneMetodo;
                        this.priceView.CostoMetodo = "0";
                    }
                    else
                    {
                        this.priceView.VariazioneMetodo = double.Parse(this.SelectedPaymentMethod.Effort, CultureInfo.InvariantCulture) - double.Parse(this.priceView.CostoMetodo, CultureInfo.InvariantCulture) + this.priceView.VariazioneMetodo;
                        this.priceView.CostoMetodo = this.SelectedPaymentMethod.Effort;
                    }
                    this.priceView.Metodo = this.SelectedPaymentMethod;
                }
                this.priceView.LoadData();

            }
        }

        private void HandlePaymentMethodChanged()
        {
            ImpostaCostoPagamento();
            var cb = new Action(() =>
            {
                bool aggiornatoScrollView = false;
                foreach (var item in ProdStack.Children)
                {
                    if (item is PrenotazioneProdottoView)
                    {
                        bool shouldBeSelected = false;

                        if (string.IsNullOrEmpty(((PrenotazioneProdottoView)(object)item).IdPrenotazioneProdottoOmaggio))
                        {
                            if (((PrenotazioneProdottoView)(object)item).CurrentProd != null)
                            {
                                if (this.SelectedPaymentMethod == null)
                                {
                                    shouldBeSelected = true;
                                }
                                else
                                {
                                    if (((PrenotazioneProdottoView)(object)item).CurrentProd.pagamento == null)
                                    {
                                        if (((PrenotazioneProdottoView)(object)item).CurrentProd.totale == 0)
                                        {
                                            shouldBeSelected = true;
                                        }
                                        else if (this.SelectedPaymentMethod.Id == "no_pagamento")
                                        {
                                            shouldBeSelected = true;
                                        }
                                        else
                                        {
                                            shouldBeSelected = false;
                                        }
                                    }
                                    else
                                    {
                                        if (((PrenotazioneProdottoView)(object)item).CurrentProd.prezzo_differito == "1")
                                        {
                                            shouldBeSelected = true;
                                        }
                                        else
                                        {
                                            foreach (Pagamento metodo in ((PrenotazioneProdottoView)(object)item).CurrentProd.pagamento)
                                            {
                                                if (this.SelectedPaymentMethod.Id == metodo.id)
                                                {
                                                    if (metodo.id == "3" && ((PrenotazioneProdottoView)(object)item).CurrentProd.gateway == this.SelectedPaymentMethod.Gateway)
                                                    {
                                                        shouldBeSelected = true;
                                                    }
                                                    else if (metodo.id == "3")
                                                    {
                                                        shouldBeSelected = false;
                                                    }
                                                    else
                                                    {
                                                        shouldBeSelected = true;
                                                    }
                                                    if (!Configs.IsTableCustomer || metodo.ritiro_in_sede != metodo.consegna)
                                                    {
                                                        if ((((PrenotazioneProdottoView)(object)item).CurrentProd.variante.consegna == 2 && OpzioniDestinazioneStack.IsVisible) || ((PrenotazioneProdottoView)(object)item).CurrentProd.variante.consegna == 1)
                                                        {
                                                            if (metodo.consegna == 0)
                                                            {
                                                                shouldBeSelected = false;
                                                            }
                                                        }
                                                        if (((PrenotazioneProdottoView)(object)item).CurrentProd.variante.consegna == 2 && !OpzioniDestinazioneStack.IsVisible || ((PrenotazioneProdottoView)(object)item).CurrentProd.variante.consegna == 0)
                                                        {
                                                            if (metodo.ritiro_in_sede == 0)
                                                            {
                                                                shouldBeSelected = false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            if ((((PrenotazioneProdottoView)(object)item).IsSelected != shouldBeSelected) && (!shouldBeSelected))
                            {
                                aggiornatoScrollView = true;
                                if (((PrenotazioneProdottoView)(object)item).CurrentProd.totale != null)
                                {
                                    if (((PrenotazioneProdottoView)(object)item).CurrentProd.totale > 0 && ((PrenotazioneProdottoView)(object)item).CurrentProd.is_prodotto_box == false)
                                    {
                                        if (shouldBeSelected)
                                        {
                                            CurrentOrder.totale_dapagare += (double)((PrenotazioneProdottoView)(object)item).CurrentProd.totale;
                                            CurrentOrder.totale_dapagare_netto += (double)((PrenotazioneProdottoView)(object)item).CurrentProd.totale;
                                        }
                                        else
                                        {
                                            CurrentOrder.totale_dapagare -= (double)((PrenotazioneProdottoView)(object)item).CurrentProd.totale;
                                            CurrentOrder.totale_dapagare_netto -= (double)((PrenotazioneProdottoView)(object)item).CurrentProd.totale;
                                        }
                                        if (priceView != null)
                                        {
                                            priceView.LoadData();
                                        }
                                    }
                                }
                            }
                            if (!shouldBeSelected)
                            {
                                foreach (var item1 in ProdStack.Children)
                                {
                                    if (item1 is PrenotazioneProdottoView)
                                    {
                                        if ((((PrenotazioneProdottoView)item1).CurrentProd.id != ((PrenotazioneProdottoView)(object)item).CurrentProd.id))
                                        {
                                            if (!string.IsNullOrEmpty(((PrenotazioneProdottoView)item1).IdPrenotazioneProdottoOmaggio) && ((PrenotazioneProdottoView)item1).IdPrenotazioneProdottoOmaggio == ((PrenotazioneProdottoView)(object)item).CurrentProd.id)
                                            {
                                                ((PrenotazioneProdottoView)item1).IsSelected = shouldBeSelected;
                                            }
                                            if (!string.IsNullOrEmpty(((PrenotazioneProdottoView)item1).IdPrenotazioneProdottoBox) && ((PrenotazioneProdottoView)item1).IdPrenotazioneProdottoBox == ((PrenotazioneProdottoView)(object)item).CurrentProd.id)
                                            {
                                                ((PrenotazioneProdottoView)item1).IsSelected = shouldBeSelected;
                                            }
                                        }
                                    }
                                }
                            }
                            if ((!((PrenotazioneProdottoView)(object)item).CurrentProd.is_prodotto_box) && (!shouldBeSelected))
                            {
                                ((PrenotazioneProdottoView)(object)item).IsSelected = shouldBeSelected;
                            }
                            if (((PrenotazioneProdottoView)(object)item).CurrentProd.id_prenotazione != CurrentOrder.id)
                            {
                                ((PrenotazioneProdottoView)(object)item).IsSelected = false;
                            }
                        }
                    }
                }
                if ((PageContent.ScrollY > 0) & (aggiornatoScrollView))
                {
                    PageContent.ScrollToAsync(0, 0, true);
                    Task.Delay(300);
                }
            });
            ScrollToTop(cb);
            this.CheckConsegna(false);
        }

        private PaymentMethod CopyPayment(PaymentMethod objToCopy)
        {
            PaymentMethod p1 = new PaymentMethod();
            if (objToCopy != null)
            {
                foreach (var prop in objToCopy.GetType().GetProperties())
                {
                    var value = prop.GetValue(objToCopy);
                    if (prop.GetSetMethod() != null)
                    {
                        prop.SetValue(p1, value);
                    }
                }
            }
            return p1;
        }

        private async void ScrollToTop(Action onCompletion)
        {
            if (this.PaymentRadioView != null)
            {
                this.PaymentRadioView.IsEnabled = false;
            }
            if (this.PaymentRadioView != null)
            {
                this.PaymentRadioView.IsEnabled = true;
            }

            onCompletion?.Invoke();
        }

        void ConfirmCart(object sender, EventArgs e)
        {
            var totalDaPagare_agg = 0.0;
            if (priceView != null)
            {
                totalDaPagare_agg = priceView.PrezzoAggiuntivo;
            }
            if (CurrentOrder.minimo_prenotazione > 0 && CurrentOrder.totale_dapagare_netto + totalDaPagare_agg > 0 && CurrentOrder.totale_dapagare_netto + totalDaPagare_agg < CurrentOrder.minimo_prenotazione)
            {
                Prometheus.DisplayAlert(Strings.Get("Warning"), "Il minimo di spesa per poter procedere è di " + Prometheus.NumberFormat(CurrentOrder.minimo_prenotazione), Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                return;
            }
            bool ForceLogin = true;
            if (IsCustomerOfTable)
            {
                ForceLogin = false;
            }
            GenericHelpers.CheckLogin(() =>
            {
                if (PaymentRadioView != null)
                {
                    if (!PaymentRadioView.IsValueValid())
                    {
                        Prometheus.DisplayAlert(Strings.Get("Warning"), "Seleziona il metodo di pagamento", Strings.Get("Close"));
                        return;
                    }
                }
                if (this._selectedProds == null || this._selectedProds.Count == 0)
                {
                    Prometheus.DisplayAlert(Strings.Get("Warning"), "Seleziona almeno un articolo", Strings.Get("Close"));
                    return;
                }

                var callback = new Action<ConfirmCartHttpResponse>((response) =>
                {
                    Refresh();
                });
                this.GetParams = new Dictionary<string, string>();
                GetParams["confirm_cart"] = "true";

                this.PostParams = new Dictionary<string, string>();
                this.PostParams["products"] = this.GetAllSelectedProducts();
                this.ProdIds = this.PostParams["products"];
                if (SelectedPaymentMethod != null)
                {
                    this.PostParams["id_pagamento"] = SelectedPaymentMethod.Id;
                    this.PostParams["gateway"] = SelectedPaymentMethod.Gateway;
                    this.PostParams["paypal"] = SelectedPaymentMethod.IsPaypal ? "true" : "false";
                }
                this.LoadRequest(GetParams, PostParams, callback);
            }, ForceLogin);
        }
        public bool Confirming { get; set; }
        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }

        void LoadRequest(Dictionary<string, string> additionalParams = null, Dictionary<string, string> postParams = null, Action<ConfirmCartHttpResponse> completionCallBack = null, bool showLoader = true)
        {
            IsLoading = showLoader;

            var myParams = new Dictionary<string, string>();
            myParams["action"] = "get_cart";
            if (!String.IsNullOrWhiteSpace(IdOrder))
            {
                myParams["id_order"] = IdOrder;
            }
            if (IsTableCart)
            {
                myParams["get_table_cart"] = "true";
            }
            if (additionalParams != null)
            {
                foreach (string key in additionalParams.Keys)
                {
                    myParams[key] = additionalParams[key];
                }
            }
            if (!string.IsNullOrWhiteSpace(this.SelectedActivityId))
            {
                myParams["selected_activity_id"] = this.SelectedActivityId;
            }
            if (!string.IsNullOrWhiteSpace(this.SelectedCustomerId))
            {
                myParams["selected_customer_id"] = this.SelectedCustomerId;
            }
            if (!string.IsNullOrWhiteSpace(this.SelectedFiglioId))
            {
                myParams["selected_figlio_id"] = this.SelectedFiglioId;
            }
            myParams["buono_spesa_denied"] = BuonoSpesaDenied.ToString();

            var confirmCartHelper = new HttpHelper();
            confirmCartHelper.Post<ConfirmCartHttpResponse>("api_carrello_v3.php", myParams, postParams);

            confirmCartHelper.OnResult += async (object sender, EventArgs e) =>
            {
                var loginArgs = ((Valsaria.Utils.HttpHelperEventArgs<ConfirmCartHttpResponse>)e);
                var response = loginArgs.response;
                if (response.Success == 1)
                {
                    this.IsCustomerOfTable = response.IsCustomerOfTable;
                    this.CustomerOfTable = response.CustomerOfTable;
                    if (response.prenotazioni.reload)
                    {
                        if (response.prenotazioni.omaggio)
                        {
                            await Prometheus.DisplayAlert("Complimenti", "Hai un omaggio nel carrello!", Strings.Get("Close"), Valsaria.Utils.AlertKind.Success);
                        }
                        LoadRequest(additionalParams, postParams, completionCallBack, showLoader);
                    }
                    else
                    {
                        completionCallBack?.Invoke(response);
                        IsLoading = false;
                    }
                }
                else
                {
                    IsLoading = false;
                    await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                    if (response.ErrorCode == "need_refresh")
                    {
                        await Task.Delay(200);
                        Refresh();
                    }
                }
            };

            confirmCartHelper.OnError += async (object sender, Exception e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        void HandleConfirmOrder(PrenotazioneNew pendingOrder)
        {
            if (pendingOrder == null)
            {
                return;
            }
            var form = new NewCartPage(pendingOrder, SelectedPaymentMethod, true);
            form.GetParams = GetParams;
            form.PostParams = PostParams;
            form.ProdIds = this.ProdIds;
            form.SelectedActivityId = SelectedActivityId;
            form.SelectedCustomerId = SelectedCustomerId;
            form.isModal = this.isModal;
            ControllerPage.PushNewPage(form);
        }

        void PerformConfirmOrder1(PrenotazioneNew pendingOrder, Dictionary<string, string> postParams)
        {
            if (!IsAdmin && Confirming && !PrivacyField.PrivacyAccepted)
            {
                Prometheus.DisplayAlert(Strings.Get("Warning"), global::Prometheus.Resources.Strings.Get("MissingPrivacy"), Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                return;
            }

            if (Configs.ShowPreferenceConsegna)
            {
                saveConsegna = "1";
            }

            if (Domicilio && SceltaConsegna)
            {
                if (!string.IsNullOrWhiteSpace(this.SelectedActivityId) && !GetParams.ContainsKey("selected_activity_id"))
                {
                    GetParams["selected_activity_id"] = this.SelectedActivityId;
                }
                if (!string.IsNullOrWhiteSpace(this.SelectedCustomerId) && !GetParams.ContainsKey("selected_customer_id"))
                {
                    GetParams["selected_customer_id"] = this.SelectedCustomerId;
                }
                var delivery = new ConsegnaPage(pendingOrder.opzioni_consegna);
                delivery.GetParams = this.GetParams;
                delivery.PostOpzioniParams = postParams;
                delivery.PostParams = this.PostParams;
                delivery.FromCartPage = this;
                ControllerPage.PushNewPage(delivery);
            }
            else
            {
                if ((pendingOrder.campi != null && pendingOrder.campi.Count > 0) && CurrentOrder.da_confermare)
                {
                    GetParams["save_consegna"] = saveConsegna;
                    if (!string.IsNullOrWhiteSpace(this.SelectedActivityId) && !GetParams.ContainsKey("selected_activity_id"))
                    {
                        GetParams["selected_activity_id"] = this.SelectedActivityId;
                    }
                    if (!string.IsNullOrWhiteSpace(this.SelectedCustomerId) && !GetParams.ContainsKey("selected_customer_id"))
                    {
                        GetParams["selected_customer_id"] = this.SelectedCustomerId;
                    }
                    if (!string.IsNullOrWhiteSpace(this.SelectedFiglioId))
                    {
                        GetParams["selected_figlio_id"] = this.SelectedFiglioId;
                    }
                    var additionalFields = new CartUserFieldPage(pendingOrder.campi, pendingOrder.valori_condizionali_campi);
                    additionalFields.GetParams = this.GetParams;
                    additionalFields.PostOpzioniParams = postParams;
                    additionalFields.PostParams = this.PostParams;
                    additionalFields.SelectedPaymentMethod = this.SelectedPaymentMethod;
                    additionalFields.FromCartPage = this;
                    ControllerPage.PushNewPage(additionalFields);
                }
                else
                {
                    this.CompleteOrder(postParams);
                }
            }
        }

        void PerformConfirmOrder(PrenotazioneNew pendingOrder)
        {
            var totalAgg = 0.0;
            if (priceView != null)
            {
                totalAgg = priceView.PrezzoAggiuntivo;
            }
            if (!IsAdmin && CurrentOrder.minimo_prenotazione > 0 && CurrentOrder.totale_dapagare_netto + totalAgg > 0 && CurrentOrder.totale_dapagare_netto + totalAgg < CurrentOrder.minimo_prenotazione)
            {
                Prometheus.DisplayAlert(Strings.Get("Warning"), "Il minimo di spesa per poter procedere è di " + Prometheus.NumberFormat(CurrentOrder.minimo_prenotazione), Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                return;
            }
            bool ForceLogin = true;
            if (IsCustomerOfTable)
            {
                ForceLogin = false;
            }

            GenericHelpers.CheckLogin(() =>
            {
                this.GetParams = new Dictionary<string, string>();
                this.PostParams = new Dictionary<string, string>();
                GetParams["confirm_cart"] = "true";
                this.PostParams["products"] = this.GetAllSelectedProducts();
                this.ProdIds = this.PostParams["products"];
                if (SelectedPaymentMethod != null)
                {
                    this.PostParams["id_pagamento"] = SelectedPaymentMethod.Id;
                    this.PostParams["gateway"] = SelectedPaymentMethod.Gateway;
                    this.PostParams["paypal"] = SelectedPaymentMethod.IsPaypal ? "true" : "false";
                }
                else if (SceltaPagamento)
                {
                    if ((!CurrentOrder.da_confermare && IsCustomerOfTable) || (CurrentOrder.da_confermare && !IsCustomerOfTable))
                    {
                        if (PaymentRadioView != null)
                        {
                            if (!PaymentRadioView.IsValueValid())
                            {
                                Prometheus.DisplayAlert(Strings.Get("Warning"), "Seleziona un metodo di pagamento", Strings.Get("Close"));
                                return;
                            }
                        }
                    }
                }

                if (CurrentOrder.consegna == 1)
                {
                    this.Domicilio = true;
                    if (CurrentOrder.opzioni_consegna.scelta_consegna == 1)
                    {
                        this.SceltaConsegna = true;
                    }
                }
                Dictionary<string, string> postParams = new Dictionary<string, string>();
                //questi sarebbero i campi opzionali e li aggiungo ai campi post::
                if (FormListView != null)
                {
                    if (CurrentOrder.opzioni != null && CurrentOrder.opzioni.Count > 0)
                    {
                        if (FormListView.CheckFields())
                        {
                            try
                            {
                                postParams = FormListView.GetAllValues();
                                String valore_spedizione = "";
                                if (CurrentOrder.opzioni != null && CurrentOrder.opzioni.Count > 0)
                                {
                                    foreach (Opzioni opt in CurrentOrder.opzioni)
                                    {
                                        var missingField = string.Format("opzione_{0}", opt.id);
                                        if (postParams.ContainsKey(missingField))
                                        {
                                            if (missingField == "opzione_domicilio")
                                            {
                                                if (this.CampiOriginalValuesAssociation.ContainsKey(postParams[missingField]))
                                                {
                                                    valore_spedizione = this.CampiOriginalValuesAssociation[postParams[missingField]]; //id di consegnadomicilio eventualmente o Si/No
                                                    if (valore_spedizione == "domicilio-0") //se mi è stato confermato lo "Si" di spedizione oppure è automatica
                                                    {
                                                        Domicilio = true;
                                                        if (CurrentOrder.opzioni_consegna.scelta_consegna == 1)
                                                        {
                                                            SceltaConsegna = true;
                                                        }
                                                    }
                                                    this.PostParams[missingField] = valore_spedizione;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Prometheus.DisplayUnknownError(e);
                            }
                        }
                        else
                        {
                            Prometheus.DisplayAlert(Strings.Get("Warning"), string.Format("{0}.", Valsaria.Resources.Strings.Get("RequiredFieldsError")), Strings.Get("Close"));
                            return;
                        }
                    }
                }
                if (this.DestinazioneListView != null && Domicilio && this.DestinazioneListView.IsVisible && CurrentOrder.opzioni_destinazione.Count > 0)
                {
                    if (DestinazioneListView.CheckFields())
                    {
                        var postParamsOpzDest = DestinazioneListView.GetAllValues();
                        if (postParamsOpzDest != null)
                        {
                            foreach (string key in postParamsOpzDest.Keys)
                            {
                                postParams[key] = postParamsOpzDest[key];
                            }
                        }
                        PerformConfirmOrder1(pendingOrder, postParams);
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Strings.Get("Warning"), string.Format("{0}.", Valsaria.Resources.Strings.Get("RequiredFieldsError")), Strings.Get("Close"));
                        return;
                    }
                }
                else
                {
                    this.PerformConfirmOrder1(pendingOrder, postParams);
                }
            }, ForceLogin);
        }

        string GetAllSelectedProducts()
        {
            var output = "";

            if (this._selectedProds != null && this._selectedProds.Count > 0)
            {
                var prods = new List<String>();
                foreach (var view in this._selectedProds)
                {
                    if (view.IsSelected && view.CurrentProd != null && !view.CurrentProd.is_prodotto_box)
                    {
                        prods.Add(view.CurrentProd.id);
                    }
                }
                output = string.Join(",", prods);
            }
            return output;
        }

        public void HideCourtesyMessage()
        {
            if (this.NothingToShowContent != null)
            {
                this.NothingToShowContent.IsVisible = false;
            }

            this.InnerContent = this.PageContent;
        }

        public void ShowCourtesyMessage(string message = null, string imageSource = null, bool canRefresh = true)
        {
            EmptyStack.IsVisible = true;

            if (Configs.IsTableCustomer)
            {
                CheckOutStk.IsVisible = true;
                CheckOutStkLbl.Text = "\uF08B";
                TapGestureRecognizer tapGestureRecognizerCheckOut = new TapGestureRecognizer();
                tapGestureRecognizerCheckOut.Tapped += async (sender, args) =>
                {
                    var continueWith = new Action(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                        });
                    });
                    var confirm = await Prometheus.DisplayAlert(Strings.Get("Warning"), "Vuoi effettuare il Check.out dal tavolo?", "Check-out", Strings.Get("Cancel"), Valsaria.Utils.AlertKind.Generic);
                    if (confirm)
                    {
                        Prometheus.MakeTableCheckOut(continueWith);
                    }
                };
                CheckOutStk.GestureRecognizers.Add(tapGestureRecognizerCheckOut);
            }
            else
            {
                CheckOutStk.IsVisible = false;
            }
        }

        public void CompleteOrder(Dictionary<string, string> postParams)
        {
            IsLoading = true;
            if (postParams != null)
            {
                foreach (string key in postParams.Keys)
                {
                    this.PostParams[key] = postParams[key];
                }
            }

            GetParams["save_consegna"] = saveConsegna;
            GetParams["action"] = "confirm_order";
            GetParams["save_consegna"] = saveConsegna;

            if (!string.IsNullOrWhiteSpace(IdOrder))
            {
                GetParams["id_order"] = IdOrder;
            }
            if (!string.IsNullOrWhiteSpace(this.SelectedActivityId))
            {
                GetParams["selected_activity_id"] = this.SelectedActivityId;
            }
            if (!string.IsNullOrWhiteSpace(this.SelectedCustomerId))
            {
                GetParams["selected_customer_id"] = this.SelectedCustomerId;
            }
            if (!string.IsNullOrWhiteSpace(this.pagato))
            {
                this.PostParams["pagato_admin"] = this.pagato;
            }

            if (SelectedPaymentMethod != null && CurrentOrder.app_skip_cart)
            {
                PostParams["id_pagamento"] = SelectedPaymentMethod.Id;
                PostParams["gateway"] = SelectedPaymentMethod.Gateway;
                PostParams["paypal"] = SelectedPaymentMethod.IsPaypal ? "true" : "false";
            }
            if (CurrentOrder.opzioni != null && CurrentOrder.opzioni.Count > 0)
            {
                foreach (Opzioni opt in CurrentOrder.opzioni)
                {
                    var missingField = string.Format("opzione_{0}", opt.id);
                    if (PostParams.ContainsKey(missingField))
                    {
                        if (opt.selezione == "multiselect")
                        {
                            var values_ids = new List<string>();
                            var keys = this.PostParams[missingField].Split(", ");
                            foreach (var key in keys)
                            {
                                if (this.CampiOriginalValuesAssociation.ContainsKey(key))
                                {
                                    values_ids.Add(this.CampiOriginalValuesAssociation[key]);
                                }
                                else
                                {
                                    values_ids.Add(key);
                                }
                            }
                            this.PostParams[missingField] = string.Join(", ", values_ids);
                        }
                        else
                        {
                            if (this.CampiOriginalValuesAssociation.ContainsKey(this.PostParams[missingField]))
                            {
                                this.PostParams[missingField] = this.CampiOriginalValuesAssociation[this.PostParams[missingField]];
                            }
                        }
                    }

                }
            }
            if (CurrentOrder.opzioni_destinazione != null && CurrentOrder.opzioni_destinazione.Count > 0)
            {
                foreach (var missingField in CurrentOrder.opzioni_destinazione)
                {
                    var missingFieldName = string.Format("opzione_{0}", missingField.id);
                    if (this.PostParams.ContainsKey(missingFieldName))
                    {
                        if (this.CampiOriginalValuesAssociation.ContainsKey(this.PostParams[missingFieldName] + missingField.id))
                        {
                            this.PostParams[missingFieldName] = this.CampiOriginalValuesAssociation[this.PostParams[missingFieldName] + missingField.id];
                        }
                    }
                }
            }

            //le spese di spedizione
            double shipping = CurrentOrder.importo_zero ? 0 : CurrentOrder.shipping_real + CostoSpedizione;

            PostParams["shipping"] = shipping.ToString();

            //facebook
            var paysWithEcommerce = false;
            if (SelectedPaymentMethod != null && SelectedPaymentMethod.HasEcommerce && string.IsNullOrWhiteSpace(SelectedActivityId) && CurrentOrder != null && CurrentOrder.totale_dapagare_netto_agg > 0)
            {
                paysWithEcommerce = true;
            }
            var fbParams = new System.Collections.Generic.Dictionary<string, object>();
            var contents = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            if (CurrentOrder.prodotti != null)
            {
                foreach (var prod in CurrentOrder.prodotti)
                {
                    var _current = new System.Collections.Generic.Dictionary<string, object>();
                    _current.Add("product", prod.variante.nome);
                    _current.Add("product_id", prod.id);
                    _current.Add("quantity", prod.qta);
                    contents.Add(_current);
                }
            }
            fbParams.Add("contents", contents);
            fbParams.Add("currency", "EUR");
            double valueFb = 0;
            if (priceView != null)
            {
                if (priceView.DaPagareAgg > 0)
                {
                    valueFb = priceView.DaPagareAgg;
                }
            }
            fbParams.Add("value", valueFb);
            Prometheus.FacebookTrackEvent(global::Prometheus.Core.Social.Facebook.FBAppEventName.Purchased, fbParams);

            if (paysWithEcommerce)
            {
                this.HandlePayment(GetParams, PostParams);
            }
            else
            {
                var helper = new HttpHelper();
                helper.Post<ConfirmCartHttpResponse>("api_carrello_v3.php", GetParams, PostParams);

                helper.OnResult += async (object sender, EventArgs e) =>
                {
                    var loginArgs = ((Valsaria.Utils.HttpHelperEventArgs<ConfirmCartHttpResponse>)e);
                    var response = loginArgs.response;
                    IsCustomerOfTable = response.IsCustomerOfTable;
                    CustomerOfTable = response.CustomerOfTable;
                    IsLoading = false;
                    await Task.Delay(200);
                    if (response.Success == 1)
                    {
                        Configs.TableCartExpireDate = response.table_closing_date;
                        NotificationManager.UpdateBadge(false);
                        if (this.CurrentOrder.da_confermare && this.IsCustomerOfTable)
                        {
                            if (this.CustomerOfTable.PeopleNumber > 1)
                            {
                                var printOut = await Prometheus.DisplayAlert(Strings.Get("Great"), "Vuoi inviare la comanda o qualcun altro nel tavolo deve ancora ordinare?", "Invia la comanda", "Non ancora", Valsaria.Utils.AlertKind.Success);
                                if (printOut)
                                {
                                    Prometheus.PrintComanda(CustomerOfTable.sessione_tavolo);
                                }
                            }
                            else
                            {
                                Prometheus.PrintComanda(CustomerOfTable.sessione_tavolo);
                            }
                        }
                        string resultDesc = global::Prometheus.Resources.Strings.Get("ThankYouOrder");
                        if (!string.IsNullOrWhiteSpace(Configs.DicituraOrdini))
                        {
                            resultDesc = $"{(global::Prometheus.Resources.Strings.Get("ThankYouOrder2"))} {Configs.DicituraOrdini}";
                        }
                        if (this.CurrentOrder.invita_partecipanti)
                        {
                            resultDesc = global::Prometheus.Resources.Strings.Get("ThankYouOrder3");
                        }
                        if (!this.CurrentOrder.da_confermare && this.IsCustomerOfTable)
                        {
                            resultDesc = "Ti aspettiamo in Cassa per il pagamento";
                        }
                        await Prometheus.DisplayAlert(Strings.Get("ThankYou"), resultDesc, Strings.Get("Close"), Valsaria.Utils.AlertKind.Success);
                        if (!this.CurrentOrder.da_confermare && this.IsCustomerOfTable)
                        {
                            Prometheus.MakeTableCheckOut();
                        }
                        //diversificare in base a se è admin o cliente!
                        if (this.IsAdmin)
                        {
                            if (isModal)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ControllerPage.ResetCustomControllerPage();
                                    ControllerPage.CloseModalPage();
                                    if (this.OnModalClosed != null)
                                    {
                                        this.OnModalClosed(sender, e);
                                    }
                                    else
                                    {
                                        ControllerPage.PushNewRootPage(new global::Prometheus.Admin.Reservation.ReservationListPage());
                                    }
                                });
                            }
                            else
                            {
                                ControllerPage.PushNewRootPage(new global::Prometheus.Admin.Reservation.ReservationListPage());
                            }
                        }
                        else
                        {
                            if (isModal)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ControllerPage.ResetCustomControllerPage();
                                    ControllerPage.CloseModalPage();
                                });
                            }
                            else
                            {
                                ControllerPage.PushNewRootPage(new NewOrderPage());
                            }
                        }
                        NewBookPage.SelectedCliente = null;
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                        if (response.ErrorCode == "need_refresh")
                        {
                            await Task.Delay(200);
                            Refresh();
                        }
                    }
                };

                helper.OnError += async (object sender, Exception e) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                };
            }
        }

        void HandlePayment(Dictionary<string, string> getParams, Dictionary<string, string> postParams)
        {
            IsLoading = false;

            if (SelectedPaymentMethod == null || !SelectedPaymentMethod.HasEcommerce || !string.IsNullOrWhiteSpace(SelectedActivityId))
            {
                return;
            }

            if (this.SelectedPaymentMethod.Gateway == "Braintree")
            {
                double amount = 0;
                if (priceView != null)
                {
                    if (priceView.DaPagareAgg > 0)
                    {
                        amount = priceView.DaPagareAgg;
                    }
                }
                int cents = (int)Math.Round(amount * 100);
                if (cents > 0)
                {
                    var braintree = new global::Prometheus.Product.Payments.Braintree3DPage("carrello", cents, IdOrder, "", getParams, postParams);
                    braintree.Invita = CurrentOrder.invita_partecipanti;
                    var formPage = braintree.GetThemedPage();
                    ControllerPage.PushNewPage(formPage);
                }
            }
            else if (this.SelectedPaymentMethod.Gateway == "Stripe")
            {
                double amount = 0;
                if (priceView != null)
                {
                    if (priceView.DaPagareAgg > 0)
                    {
                        amount = priceView.DaPagareAgg;
                    }
                }
                int cents = (int)Math.Round(amount * 100);
                if (cents > 0)
                {
                    var stripe = new global::Prometheus.Product.Payments.Stripe3DPage("carrello", cents, IdOrder, "", getParams, postParams);
                    stripe.Invita = CurrentOrder.invita_partecipanti;
                    var formPage = stripe.GetThemedPage();
                    ControllerPage.PushNewPage(formPage);
                }
            }
            else if (this.SelectedPaymentMethod.Gateway == "Paypal")
            {
                double amount = 0;
                if (priceView != null)
                {
                    if (priceView.DaPagareAgg > 0)
                    {
                        amount = priceView.DaPagareAgg;
                    }
                }
                int cents = (int)Math.Round(amount * 100);
                if (cents > 0)
                {
                    var paypal = new global::Prometheus.Product.Payments.PayPalPaymentPage("carrello", cents, IdOrder, "", getParams, postParams);
                    paypal.Invita = CurrentOrder.invita_partecipanti;
                    var formPage = paypal.GetThemedPage();
                    ControllerPage.PushNewPage(formPage);
                }
            }
            else if (this.SelectedPaymentMethod.Gateway == "ClearPay")
            {
                double amount = 0;
                if (priceView != null)
                {
                    if (priceView.DaPagareAgg > 0)
                    {
                        amount = priceView.DaPagareAgg;
                    }
                }
                int amountInt = (int)amount;
                if (amountInt > 0)
                {
                    double shippingAmount = 0;
                    if (priceView != null && priceView.Shipping > 0)
                    {
                        shippingAmount = priceView.Shipping;
                    }
                    var clearPay = new global::Prometheus.Product.Payments.ClearPayPaymentPage("carrello", amountInt, (int)shippingAmount, IdOrder, "", getParams, postParams);
                    clearPay.Invita = CurrentOrder.invita_partecipanti;
                    var formPage = clearPay.GetThemedPage();
                    ControllerPage.PushNewPage(formPage);
                }
            }
            else if (this.SelectedPaymentMethod.Gateway == "Satispay")
            {
                double amount = 0;
                if (priceView != null)
                {
                    if (priceView.DaPagareAgg > 0)
                    {
                        amount = priceView.DaPagareAgg;
                    }
                }
                int cents = (int)Math.Round(amount * 100);
                if (cents > 0)
                {
                    var satipsay = new global::Prometheus.Product.Payments.SatispayPage("carrello", cents, IdOrder, "", getParams, postParams);
                    satipsay.Invita = CurrentOrder.invita_partecipanti;
                    var formPage = satipsay.GetThemedPage();
                    ControllerPage.PushNewPage(formPage);
                }
            }
        }
    }
}
