using Prometheus.Admin.Reservation.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.Media;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Resources;
using Prometheus.User;
using Prometheus.UtilityPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation.Core
{
    public partial class PrenotazioneProdottoView : ContentView
    {
        public ReservationProduct CurrentProd { get; set; }
        Page _parentPage { get; set; }
        List<ReservationUser> _utenti { get; set; }
        bool _show_price { get; set; }
        public string IdPrenotazioneProdottoOmaggio { get; set; }
        public string IdAttivita { get; set; }


        public PrenotazioneProdottoView(ReservationProduct currentProd, Page parentPage, List<ReservationUser> utenti, string show_price = null, string id_attivita = "")
        {
            InitializeComponent();

            CurrentProd = currentProd;
            _parentPage = parentPage;
            _utenti = utenti;
            IdAttivita = id_attivita;
            IdPrenotazioneProdottoOmaggio = currentProd.id_prenotazione_prodotto;

            if (show_price == null)
            {
                _show_price = true;
            }
            else
            {
                _show_price = (show_price == "1");
            }

            if (CurrentProd.images != null && CurrentProd.images.Count > 0)
            {
                ProdImg.Source = CurrentProd.images[0].Preview;
            }

            if (!String.IsNullOrWhiteSpace(CurrentProd.codice))
            {
                ProdLbl.Text = string.Format("{0} {1}", CurrentProd.codice, CurrentProd.nome).ToUpper();
            }
            else
            {
                ProdLbl.Text = string.Format("{0}", CurrentProd.nome).ToUpper();
            }

            if (CurrentProd.variante != null && !String.IsNullOrWhiteSpace(CurrentProd.variante.nome) && CurrentProd.nome.ToUpper() != CurrentProd.variante.nome.ToUpper())
            {
                VariableLbl.Text = string.Format("{0} {1}", CurrentProd.variante.codice, CurrentProd.variante.nome);
            }
            else
            {
                VariableLbl.IsVisible = false;
            }

            if (!String.IsNullOrWhiteSpace(CurrentProd.codice_prenotazione))
            {
                CodPrenotazioneLbl.Text = string.Format("{0} {1}", "Codice:",CurrentProd.codice_prenotazione);
            }
            else
            {
                CodPrenotazioneLbl.IsVisible = false;
            }

            if (!String.IsNullOrWhiteSpace(CurrentProd.qta_prenotazione) && CurrentProd.qta_prenotazione != "0")
            {
                QtaPrenotazioneLbl.Text = $"{(global::Prometheus.FirstTheme.Resources.Strings.Get("quantita_totale"))}:"+" "+ CurrentProd.qta_prenotazione + " " + CurrentProd.dicitura_quantita;
            }
            else
            {
                QtaPrenotazioneLbl.IsVisible = false;
            }

            FieldsButton.Text = "Chiusura Ordine \uF022";
            OperatoriButton.Text = "Modifica Operatori \uF14B";
            DataLblButton.Text = "Modifica Data \uF14B";

            if (!String.IsNullOrWhiteSpace(CurrentProd.data_servizio) && CurrentProd.data_servizio != "0000-00-00")
            {
                if (!String.IsNullOrWhiteSpace(CurrentProd.data_servizio_fine) && CurrentProd.data_servizio_fine != "0000-00-00")
                {
                    try
                    {
                        var dataInizio = DateTime.Parse(CurrentProd.data_servizio);
                        var dataFine = DateTime.Parse(CurrentProd.data_servizio_fine);

                        string dateformatInizio = "";
                        string dateformatFine = "";
                        if (!String.IsNullOrWhiteSpace(CurrentProd.orario))
                        {
                            dateformatInizio = "dd/MM/yyyy HH:mm";
                        }
                        else
                        {
                            dateformatInizio = "dd/MM/yyyy";
                        }

                        if (!String.IsNullOrWhiteSpace(CurrentProd.orario_fine))
                        {
                            dateformatFine = "dd/MM/yyyy HH:mm";
                        }
                        else
                        {
                            dateformatFine = "dd/MM/yyyy";
                        }

                        DataLbl.Text = $"{Strings.Get("From")}: {dataInizio.ToString(dateformatInizio)}\n{Strings.Get("To")}: {dataFine.ToString(dateformatFine)}";
                    }
                    catch (Exception)
                    {
                        DataLbl.IsVisible = false;
                    }

                }
                else
                {
                    try
                    {
                        string dateFormat = "";
                        if (!String.IsNullOrWhiteSpace(CurrentProd.orario))
                        {
                            dateFormat = "dd/MM/yyyy HH:mm";
                        }
                        else
                        {
                            dateFormat = "dd/MM/yyyy";
                        }

                        var data = DateTime.Parse(CurrentProd.data_servizio);

                        DataLbl.Text = $"{Strings.Get("Date")}: {data.ToString(dateFormat)}";
                    }
                    catch (Exception)
                    {
                        DataLbl.IsVisible = false;
                    }

                }

                if (((ReservationDetailPage)_parentPage).CurrentPrenotazione.can_edit_campi)
                {
                    DataLblButton.IsVisible = true;
                }
            }
            else
            {
                DataLbl.IsVisible = false;
            }

            if (!String.IsNullOrWhiteSpace(CurrentProd.coupon))
            {
                CouponLbl.Text = string.Format("{0} {1}", "Coupon", CurrentProd.coupon);
            }
            else
            {
                CouponLbl.IsVisible = false;
            }

            bool foundOne = false;
            if (CurrentProd.campi_personalizzati != null && CurrentProd.campi_personalizzati.Count > 0)
            {
                foreach (var m in CurrentProd.campi_personalizzati)
                {
                    if (!String.IsNullOrWhiteSpace(m.valore))
                    {
                        foundOne = true;
                        FieldLbl.Text += $"{m.campo}: {m.valore} ";
                    }
                }
            }
            FieldLbl.IsVisible = foundOne;

            foundOne = false;
            OpzLbl.IsVisible = foundOne;

            foundOne = false;
            if (CurrentProd.operatori != null && CurrentProd.operatori.Count > 0)
            {
                List<string> lista = new List<string>();
                foreach (var m in CurrentProd.operatori)
                {
                    if (!String.IsNullOrWhiteSpace(m.CellTitle))
                    {
                        foundOne = true;
                        var value = m.CellTitle;
                        lista.Add(value);
                    }
                }
                OperatoriLbl.Text = string.Join("\n", lista);
            }
            OperatoriLbl.IsVisible = foundOne;

            foundOne = false;
            if (CurrentProd.sede != null)
            {
                foundOne = true;
                NegozioStack.IsVisible = true;
                var text = CurrentProd.sede.sede;
                text += "\n" + CurrentProd.sede.via + ", " + CurrentProd.sede.cap + " " + CurrentProd.sede.citta + " (" + CurrentProd.sede.provincia + ")";
                SedeLbl.Text = text;
            }
            SedeLbl.IsVisible = foundOne;

            if (!String.IsNullOrEmpty(this.IdPrenotazioneProdottoOmaggio))
            {
                PaymentLbl.Text = "Omaggio";
            }

            string lblQta = global::Prometheus.FirstTheme.Resources.Strings.Get("Amount");

            if (!String.IsNullOrEmpty(CurrentProd.dicitura_quantita))
            {
                lblQta = CurrentProd.dicitura_quantita;
            }

            QuantityLbl.Text = $"{lblQta}: {CurrentProd.qta}";

            foundOne = false;
            if (CurrentProd.invitati != null && CurrentProd.invitati.Count > 0)
            {
                InvitatiStack.IsVisible = true;
                List<string> lista = new List<string>();
                foreach (var m in CurrentProd.invitati)
                {
                    if (!String.IsNullOrWhiteSpace(m.CellTitle) && m.is_selected)
                    {
                        foundOne = true;
                        var value = m.CellTitle;
                        lista.Add(value);
                    }
                }
                InvitatiLbl.Text = string.Join("\n", lista) + "\n";
            }
            InvitatiLbl.IsVisible = foundOne;

            if (!String.IsNullOrWhiteSpace(CurrentProd.ombrellone_name))
            {
                if (CurrentProd.qta == "1" && CurrentProd.is_ombrellone == 1)
                {
                    QuantityLbl.Text = string.Format("{0}: {1}", "Ombrellone", CurrentProd.ombrellone_name);
                }
                else
                {
                    QuantityLbl.Text += string.Format("\n{0}: {1}", "Ombrellone", CurrentProd.ombrellone_name);
                }

            }

            bool found = false;

            var dicOpz = new Dictionary<string,string>();
            if (CurrentProd.opzioni != null && CurrentProd.opzioni.Count > 0)
            {
                foreach (var m in CurrentProd.opzioni)
                {
                    if (!String.IsNullOrWhiteSpace(m.valore))
                    {
                        string val = m.valore;

                        if (m.prezzo_siva > 0)
                        {
                            val += " - " + Prometheus.NumberFormat(m.prezzo_siva, true);

                            if (CurrentProd.id_iva != "0" && CurrentProd.iva_testo != null && !String.IsNullOrWhiteSpace(CurrentProd.iva_testo.testo))
                            {
                                val += " + I.V.A. " + CurrentProd.iva_testo.testo;
                            }
                        }


                        if (dicOpz == null || !dicOpz.ContainsKey(m.opzione))
                        {
                            dicOpz[m.opzione] = val;
                        }
                        else
                        {
                            dicOpz[m.opzione] += ":\n" + val;
                        }
                    }
                }

                foreach (var m in dicOpz)
                {
                    var s = new StackLayout()
                    {
                        Padding = 0
                    };
                    var i = new StackLayout()
                    {
                        Padding = new Thickness(0, 1),
                        Spacing = 1
                    };
                    var l2 = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = m.Key.ToUpper(),
                        FontSize = 11,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                    };

                    i.Children.Add(l2);

                    if (!String.IsNullOrEmpty(m.Value))
                    {
                        string value = m.Value;
                        var l1 = new Label()
                        {
                            TextColor = Color.FromHex("#303030"),
                            Text = value,
                            FontSize = 11,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                        };

                        i.Children.Add(l1);
                    }

                    s.Children.Add(i);
                    FieldStack.Children.Add(s);
                }

                found = true;
            }

            if (CurrentProd.campi_visualizza != null && CurrentProd.campi_visualizza.Count > 0)
            {
                foreach (var m in CurrentProd.campi_visualizza)
                {
                    var s = new StackLayout()
                    {
                        Padding = 0
                    };
                    var i = new StackLayout()
                    {
                        Padding = new Thickness(0, 1),
                        Spacing = 1
                    };

                    var l2 = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = m.Name.ToUpper(),
                        FontSize = 11,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                    };

                    i.Children.Add(l2);

                    if (m.Valori != null && m.Valori.Count > 0)
                    {
                        var value = m.Valori[0].valore;
                        if (m.Type == "data" || m.Type == "native-data")
                        {
                            try
                            {
                                var data = DateTime.Parse(m.Valori[0].valore);
                                value = data.ToString("dd/MM/yyyy");
                            }
                            catch (Exception e)
                            {
                            }
                        }

                        if (String.IsNullOrWhiteSpace(m.Valori[0].valore))
                        {
                            value = " - ";
                        }

                        var l1 = new Label()
                        {
                            TextColor = Color.FromHex("#303030"),
                            Text = value,
                            FontSize = 11,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                        };

                        i.Children.Add(l1);
                    }

                    s.Children.Add(i);
                    FieldStack.Children.Add(s);
                }

                found = true;
            }

            if (CurrentProd.campi != null && CurrentProd.campi.Count > 0)
            {
                String indirizzo_completo = "";
                foreach (var m in CurrentProd.campi)
                {
                    if (m.LogicFieldType == "indirizzo" && !String.IsNullOrEmpty(m.Answer))
                    {
                        if(indirizzo_completo == "")
                        {
                            indirizzo_completo += m.Answer;
                        }else
                        {
                            indirizzo_completo += " " + m.Answer;
                        }
                    }

                    if (m.LogicFieldType == "citta" && !String.IsNullOrEmpty(m.Answer))
                    {
                        if (indirizzo_completo == "")
                        {
                            indirizzo_completo += m.Answer;
                        }
                        else
                        {
                            indirizzo_completo += " " + m.Answer;
                        }
                    }

                    if (m.LogicFieldType == "provincia" && !String.IsNullOrEmpty(m.Answer))
                    {
                        if (indirizzo_completo == "")
                        {
                            indirizzo_completo += m.Answer;
                        }
                        else
                        {
                            indirizzo_completo += " " + m.Answer;
                        }
                    }
                }
                foreach (var field in CurrentProd.campi)
                {
                    var s = new StackLayout()
                    {
                        Padding = 0
                    };
                    var i = new StackLayout()
                    {
                        Padding = new Thickness(0, 1),
                        Spacing = 1
                    };

                    var j = new StackLayout()
                    {
                        Padding = new Thickness(0, 1),
                        Spacing = 1
                    };

                    var l2 = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = field.Name.ToUpper(),
                        FontSize = 11,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                    };

                    var DonwloadDoc = true;

                    if (field.Type == "file" || field.Type == "multifile")
                    {
                        if (field.Files != null && field.Files.Count > 0)
                        {
                            DonwloadDoc = false;


                            var listafoto = new List<global::Prometheus.Core.Entities.Image>();
                            int index = 0;
                            foreach (var d in field.Files)
                            {
                                var fileShow = d.valore;
                                var fileLink = d.document_doc;

                                if (d.myme_type != null && d.myme_type.Contains("image"))
                                {
                                    fileLink = d.file;

                                }
                                else if (d.myme_type != null && d.myme_type.Contains("pdf"))
                                {

                                    fileLink = d.document_pdf;
                                }
                                var g = new StackLayout()
                                {
                                    Padding = new Thickness(0, 0, 0, 0)
                                };

                                var img = new Xamarin.Forms.Image()
                                {
                                    Source = fileLink,
                                    WidthRequest = 80,
                                    HeightRequest = 80,
                                    HorizontalOptions = LayoutOptions.Start,
                                    Aspect = Aspect.AspectFill
                                };
                                var name = new Label()
                                {
                                    FontSize = 14,
                                    Text = fileShow,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    Margin = 10,
                                    TextColor = Color.FromHex("#333333")
                                };

                                if (d.myme_type != null && d.myme_type.Contains("image"))
                                {

                                    var foto = new global::Prometheus.Core.Entities.Image();
                                    foto.AbsolutePath = fileLink;
                                    foto.Preview = fileLink;
                                    foto.Caption = fileShow;
                                    foto.Index = index;
                                    listafoto.Add(foto);

                                    index++;

                                    var tapping = new TapGestureRecognizer();

                                    tapping.Tapped += async (sender1, args) =>
                                    {
                                        Prometheus.AppIsLoading = true;

                                        var callingPage = Instantiator.GetThemedPage<GalleryPage>(listafoto, foto.Index);
                                        await ControllerPage.OpenModalPage(callingPage);
                                    };

                                    tapping.NumberOfTapsRequired = 1;

                                    g.GestureRecognizers.Add(tapping);
                                }
                                else
                                {
                                    var webViewPage = new WebViewPage(d.valore, d.file, false, false, false);
                                    webViewPage.Title = d.valore;
                                    webViewPage.isModal = true;

                                    var navPage = new Valsaria.UI.Pages.NavigationPage(webViewPage)
                                    {
                                        BarBackgroundColor = Configs.MainColors[0],
                                        BarTextColor = Configs.TextColors[0]
                                    };

                                    navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () => {

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ControllerPage.ResetCustomControllerPage();
                                            ControllerPage.CloseModalPage();
                                        });

                                    }, ToolbarItemOrder.Default, 0));

                                    var docTapping = new TapGestureRecognizer();

                                    docTapping.Tapped += async (sender1, args) =>
                                    {

                                        if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                                        {
                                            Browser.OpenAsync(d.file);
                                        }
                                        else
                                        {
                                            await ControllerPage.OpenModalPageAsync(navPage);
                                            ControllerPage.SetCustomControllerPage(navPage);
                                        }

                                        
                                    };

                                    docTapping.NumberOfTapsRequired = 1;
                                    g.GestureRecognizers.Add(docTapping);
                                }

                                g.Children.Add(img);
                                g.Children.Add(name);



                                j.Children.Add(g);
                            }

                        }
                    }

                    if (field.Type == "data" || field.Type == "native-data")
                    {
                        try
                        {
                            var data = DateTime.Parse(field.Answer);
                            field.Answer = data.ToString("dd/MM/yyyy");
                        }
                        catch (Exception e)
                        {
                        }
                    }

                    string value = field.Answer;

                    if (String.IsNullOrWhiteSpace(field.Answer))
                    {
                        value = " - ";
                    }

                    var l1 = new Label()
                    {
                        TextColor = Color.FromHex("#303030"),
                        Text = value,
                        FontSize = 11,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                    };

                    i.Children.Add(l2);

                    if (DonwloadDoc)
                    {

                        i.Children.Add(l1);

                    }
                    else
                    {
                        i.Children.Add(j);
                    }

                    s.Children.Add(i);

                    if (field.LogicFieldType == "telefono")
                    {
                        var tapping = new TapGestureRecognizer();

                        tapping.Tapped += async (sender1, args) =>
                        {
                            await Xamarin.Essentials.Launcher.OpenAsync("tel:" + field.Answer);
                        };

                        tapping.NumberOfTapsRequired = 1;

                        i.GestureRecognizers.Add(tapping);
                    }

                    if (field.LogicFieldType == "indirizzo" || field.LogicFieldType == "citta" || field.LogicFieldType == "provincia")
                    {
                        if(indirizzo_completo != "")
                        {
                            var mapTap = new TapGestureRecognizer();

                            mapTap.Tapped += async (sender1, args) =>
                            {

                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await Xamarin.Essentials.Launcher.OpenAsync("http://maps.apple.com/?q=" + indirizzo_completo.Replace(" ", "+"));
                                }
                                else if (Device.RuntimePlatform == Device.Android)
                                {
                                    await Xamarin.Essentials.Launcher.OpenAsync("geo:0,0?q=" + indirizzo_completo.Replace(" ", "+"));
                                }
                            };
                            mapTap.NumberOfTapsRequired = 1;

                            i.GestureRecognizers.Add(mapTap);
                        }
                    }

                    FieldStack.Children.Add(s);
                }

                found = true;
            }

            FieldStack.IsVisible = found;
            
            AnticipoLbl.IsVisible = false;

            selectedStato = CurrentProd.stato;

            FieldsButton.IsVisible = (CurrentProd.has_closing_fields && (selectedStato == "evasa" || selectedStato == "chiusa" || selectedStato == "fatturata"));
            SetPickerItemSource(CurrentProd.stato, CurrentProd.stato_testo);

            if (CurrentProd.cambio_stato == 0)
            {
                StatoPicker.IsEnabled = false;
            }

            var formatedPrice = new FormattedString();

            if (
                    CurrentProd.prezzo > 0 && _show_price == true
               )
            {
                formatedPrice.Spans.Add(new Span() { FontSize = 15, Text = $"{(global::Prometheus.FirstTheme.Resources.Strings.Get("Price"))}", FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null });

                if (CurrentProd.prezzo_differito == "1")
                {
                    formatedPrice.Spans.Add(new Span() { FontSize = 10, Text = " (a partire da)", FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null });
                }

                formatedPrice.Spans.Add(new Span() { FontSize = 15, Text = ": ", FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null });

                string prezzo = "";
                if (CurrentProd.sconto > 0)
                {
                    prezzo = Prometheus.NumberFormat(CurrentProd.prezzo_sconto, true);
                }
                else
                {
                    prezzo = Prometheus.NumberFormat(CurrentProd.prezzo, true);
                }

                formatedPrice.Spans.Add(new Span() { FontSize = 17, Text = prezzo, FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, TextColor=Color.FromHex("#333333") });

                if (CurrentProd.iva_testo != null)
                {
                    formatedPrice.Spans.Add(new Span() { FontSize = 10, Text = " + I.V.A. " + CurrentProd.iva_testo.testo, FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, TextColor = Color.FromHex("#333333") });
                }

            }

            PriceLbl.FormattedText = formatedPrice;

            if (CurrentProd.sconto > 0)
            {
                PriceOrigLbl.Text = $"invece di <s style=\"text - decoration: line - through; \">€ {CurrentProd.prezzo:F2}</s>";
                PriceOrigLbl.IsVisible = true;
            }else 
            {
                PriceOrigLbl.IsVisible = false;
            }

            LoadReservationFields();

        }

        string selectedStato { get; set; }
        string selectedStatoLogico { get; set; }

        private void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (StatoPicker.SelectedItem != null)
            {
                var stato = StatoPicker.SelectedItem as string;
                if (stato != null && StatiAssociation != null && StatiAssociation.ContainsKey(stato))
                {
                    selectedStato = StatiAssociation[stato];
                    selectedStatoLogico = StatiLogicAssociation[stato];
                }
                else
                {
                    selectedStato = null;
                    selectedStatoLogico = null;
                }
            }
            else
            {
                selectedStato = null;
                selectedStatoLogico = null;
            }
        }

        private async void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            if (selectedStato == null)
                return;

            if (CurrentProd.stato_testo?.ToLower() != selectedStato.ToLower())
            {
                bool answer = await Prometheus.DisplayAlert("Cambio di stato",
                    "Confermi l'operazione?",
                    "Ok",
                    "Annulla",
                    Valsaria.Utils.AlertKind.Generic);

                if (!answer)
                {
                    SetPickerItemSource(CurrentProd.stato, CurrentProd.stato_testo);
                }
                else
                {
                    SendStatusUpdate(selectedStato, selectedStatoLogico, false, "stato_testo");
                }
            }
        }

        void LoadReservationFields()
        {
            if (CurrentProd.reservation_files != null && CurrentProd.reservation_files.Count > 0)
            {
                ReservationFilesStack.Margin = new Thickness(0, 0, 0, 0);
                ReservationFilesStack.Children.Clear();

                foreach (ReservationFiles f in CurrentProd.reservation_files)
                {
                    Label l = new Label();

                    FormattedString formatted = new FormattedString();

                    var span0 = new Span()
                    {
                        Text = f.filename.ToUpper() + "  ",
                        FontSize = 13,
                        TextColor = Color.Red,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                    };

                    formatted.Spans.Add(span0);

                    var span1 = new Span()
                    {
                        Text = '\uF1C1'.ToString(),
                        FontSize = 13,
                        TextColor = Color.Red,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "FontAwesome" : Device.RuntimePlatform == "Android" ? "Fonts/FontAwesome.ttf#FontAwesome" : null
                    };

                    formatted.Spans.Add(span1);

                    l.FormattedText = formatted;

                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (sender, args) => {
                        try
                        {
                            Device.OpenUri(new Uri(f.path));
                        }
                        catch (Exception ex)
                        {
                            Prometheus.DisplayUnknownError(ex);
                        }
                    };

                    l.GestureRecognizers.Add(tap);

                    ReservationFilesStack.Children.Add(l);
                }

                ReservationFilesStack.IsVisible = true;
            }
            else
            {
                ReservationFilesStack.IsVisible = false;
            }
        }

        void ViewClosingFields(object s, EventArgs ev)
        {
            Prometheus.AppIsLoading = true;

            HttpHelper helper = new HttpHelper();
            var dic = new Dictionary<string, string>();

            dic["action"] = "get_closing_fields_list";
            dic["id_prenotazione"] = CurrentProd.id_prenotazione;
            dic["id_prenotazione_prodotto"] = CurrentProd.id;

            helper.Get<ChangeProductStateHttpResponse>("api_azienda_prenotazioni_v3.php", dic);

            helper.OnResult += (sender, e) =>
            {
                var http = (HttpHelperEventArgs<ChangeProductStateHttpResponse>)e;

                var response = http.response;

                Prometheus.AppIsLoading = false;

                if (response.Success == 1)
                {
                    var page = new ClosingFieldsPage(response.ClosingFields,_parentPage,CurrentProd.id, response.can_edit_campi_final);

                    page.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", async () => {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                        });

                    }, ToolbarItemOrder.Default, 0));

                    var navPage = new Valsaria.UI.Pages.NavigationPage(page)
                    {
                        BarBackgroundColor = Configs.MainColors[0],
                        BarTextColor = Configs.TextColors[0]
                    };

                    ControllerPage.OpenModalPage(navPage);                    
                    ControllerPage.SetCustomControllerPage( navPage);

                }
                else
                {
                    Prometheus.DisplayError(response.Error);
                }
            };

            helper.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        private async void EditData(object s, EventArgs ev)
        {
            var editBookPage = new EditBookPage(CurrentProd.id);
            editBookPage.isModal = true;

            editBookPage.OnModalClosed += async (sender, e) =>
            {
                if (_parentPage != null && _parentPage is IRefreshablePage)
                {
                    ((IRefreshablePage)_parentPage).Refresh();
                }
            };

            var navPage = new Valsaria.UI.Pages.NavigationPage(editBookPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };

            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () => {

                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });

            }, ToolbarItemOrder.Default, 0));

            await ControllerPage.OpenModalPageAsync(navPage);
            ControllerPage.SetCustomControllerPage(navPage);
        }

        void ViewOperatori(object s, EventArgs ev)
        {
            SelOperatori p = new SelOperatori(_parentPage, CurrentProd.operatori_select, CurrentProd.id, null);

            ControllerPage.PushNewPage(p);
        }

        void SendStatusUpdate(string requestedState, string requestedStateLogic = "", bool skipFieldCheck = false, string campo = "stato_testo")
        {
            Prometheus.AppIsLoading = true;

            HttpHelper helper = new HttpHelper();

            var dic = new Dictionary<string, string>();

            dic["campo"] = campo;
            dic["valore"] = requestedState;
            dic["id_prenotazione"] = CurrentProd.id_prenotazione;
            dic["indice"] = CurrentProd.indice;

            if (skipFieldCheck)
            {
                dic["skip_field_check"] = "true";
            }
            
            helper.Post<ChangeProductStateHttpResponse>("api_azienda_aggiorna_prenotazione.php", null, dic);

            helper.OnResult += (sender, e) =>
            {
                var http = (HttpHelperEventArgs<ChangeProductStateHttpResponse>)e;

                var response = http.response;

                Prometheus.AppIsLoading = false;

                if (response.Success == 1)
                {
                    if(campo == "stato_testo")
                    {
                        CurrentProd.stato_testo = requestedState;
                        CurrentProd.stato = requestedStateLogic;
                    }

                    if (campo == "id_operatore")
                    {
                        CurrentProd.id_operatore = requestedState;
                    }

                    if (response.CurrentReservationFiles != null && response.CurrentReservationFiles.Count > 0)
                    {
                        CurrentProd.reservation_files = response.CurrentReservationFiles;
                        LoadReservationFields();
                    }

                    FieldsButton.IsVisible = (CurrentProd.stato == "evasa" || CurrentProd.stato == "chiusa" || CurrentProd.stato == "fatturata");

                    NotificationManager.UpdateBadge(false, 0);

                    if (_parentPage != null && _parentPage is IRefreshablePage)
                    {
                        ((IRefreshablePage)_parentPage).Refresh();
                    }
                    
                }
                else if(response.ClosingFields.Count > 0)
                {
                    MissingFieldsPage page = new MissingFieldsPage(true, response.intestazione);
                    page.id_prenotazione = CurrentProd.id_prenotazione;
                    page.indice = CurrentProd.indice;

                    foreach(string key in dic.Keys){
                        page.queryParams[key] = dic[key];
                    }

                    page.api = "api_azienda_prenotazione_fields.php";
                    page.Title = "Campi richiesti chiusura";
                    page.CompletionCallBack = () => { SendStatusUpdate(requestedState, requestedStateLogic, true, "stato_testo"); };

                    var modalPage = page.GetThemedPage(SetSavedValues(response.ClosingFields,page), response.valori_condizionali_campi);

                    modalPage.ToolbarItems.Add(new ToolbarItem("Salva", "floppy.png", () => {

                        HandleSaveCurrentFieldsState(page.GetFieldsDictionary(),page.GetFilesDictionary());
                        Prometheus.DisplayAlert("Dati Salvati", "I dati sono stati salvati correttamente", "Chiudi", AlertKind.Success);

                    }, ToolbarItemOrder.Default, 0));

                    modalPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", async () => {

                        bool answer = await Prometheus.DisplayAlert(
                            "Chiusura Pagina",
                            "Sei sicuro di voler chiudere questa pagina senza salvare le modifiche?",
                            "Chiudi",
                            "Annulla",
                            AlertKind.Generic);

                        if (answer)
                        {
                            await ControllerPage.CloseModalPage();
                        }

                    }, ToolbarItemOrder.Default, 0));


                    var navPage = new Valsaria.UI.Pages.NavigationPage(modalPage)
                    {
                        BarBackgroundColor = Configs.MainColors[0],
                        BarTextColor = Configs.TextColors[0]
                    };

                    ControllerPage.OpenModalPage(navPage);

                }
                else
                {
                    Prometheus.DisplayAlert("Errore", "Si è verificato un errore nel cambio di stato di questo prodotto.", "Chiudi", Valsaria.Utils.AlertKind.Error);
                }

                SetPickerItemSource(CurrentProd.stato, CurrentProd.stato_testo);
            };

            helper.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayError("Si è verificato un errore nel cambio di stato di questo prodotto.", e);

                SetPickerItemSource(CurrentProd.stato, CurrentProd.stato_testo);

            };
        }

        void HandleSaveCurrentFieldsState(Dictionary<string, string> dic, Dictionary<string,FileByteStream> dicFiles)
        {
            string keyPref = "closing_fields_saved_" + CurrentProd.id_prenotazione + "_" + CurrentProd.indice;
            UserPreferences.JsonSave<Dictionary<string, string>>(keyPref, dic);

            string keyFiles = "closing_fields_files_saved_" + CurrentProd.id_prenotazione + "_" + CurrentProd.indice;
            UserPreferences.JsonSave<Dictionary<string, FileByteStream>>(keyFiles, dicFiles);
        }

        List<MissingField> SetSavedValues(List<MissingField> fields,MissingFieldsPage page)
        {
            string keyPref = "closing_fields_saved_" + CurrentProd.id_prenotazione + "_" + CurrentProd.indice;
            Dictionary<string,string> dic = UserPreferences.JsonGet<Dictionary<string,string>>(keyPref);

            string keyFiles = "closing_fields_files_saved_" + CurrentProd.id_prenotazione + "_" + CurrentProd.indice;
            Dictionary<string, FileByteStream> dicFiles = UserPreferences.JsonGet<Dictionary<string, FileByteStream>>(keyFiles);

            if (fields != null && fields.Count > 0 && dic != null)
            {
                foreach (var f in fields)
                {
                    if (dic.ContainsKey($"campo_{f.Id}"))
                    {
                        var val = dic[$"campo_{f.Id}"];

                        if (val != null)
                        {
                            if (f.Type == "multiselect")
                            {
                                var selArr = val.Split(", ", StringSplitOptions.None);
                                f.Answers = new List<string>(selArr);
                            }
                            else if (f.Type == "range")
                            {
                                var selArr = val.Split("-", StringSplitOptions.None);
                                if (selArr.Length > 1)
                                {
                                    f.AnswerStartingValue = selArr[0];
                                    f.AnswerEndingValue = selArr[1];
                                }
                            }
                            else if (f.Type != "file" && f.Type != "multifile" && f.Type != "signature")
                            {
                                f.Answer = val;
                            }
                        }
                    }
                }
            }

            if (fields != null && fields.Count > 0 && dicFiles != null)
            {
                var dic2 = new Dictionary<string, FileByteStream>();
                var list2 = new List<Dictionary<string, FileByteStream>>();

                foreach (var f in fields)
                {
                    if (dicFiles.ContainsKey($"campo_{f.Id}"))
                    {
                        var val = dicFiles[$"campo_{f.Id}"];

                        if (val != null)
                        {
                            if (f.Type == "signature")
                            {
                                dic2.Add($"campo_{f.Id}", val);
                                list2.Add(dic2);
                                page.fileSavedFields = list2;
                                f.Type = "signatureSaved";
                            }
                        }
                    }
                }

            }

            return fields;
        }

        Dictionary<string, string> StatiAssociation { get; set; }
        Dictionary<string, string> StatiLogicAssociation { get; set; }
        void SetPickerItemSource(string stato, string stato_testo)
        {
            StatiAssociation = new Dictionary<string, string>();
            StatiLogicAssociation = new Dictionary<string, string>();

            int contatore = 0;
            int selItemIndex = 0;

            int skipCount = 0;
            var stateSource = new List<string>();

            string statiAmmessi = "";

            foreach (StatiPrenotazione s in CurrentProd.stati_prenotazione)
            {
                if (stato.ToLower() == s.stato_logico.ToLower())
                {
                    statiAmmessi = s.stati_ammessi;
                }
            }

            foreach (StatiPrenotazione s in CurrentProd.stati_prenotazione)
            {
                if (statiAmmessi.Contains(contatore + ",") || String.IsNullOrWhiteSpace(stato_testo))
                {
                    stateSource.Add(s.stato);
                    StatiAssociation[s.stato] = s.stato;
                    StatiLogicAssociation[s.stato] = s.stato_logico;

                    if (stato_testo != null && stato_testo == s.stato)
                    {
                        selItemIndex = skipCount;
                    }
                    skipCount++;
                }

                contatore++;
            }

            StatoPicker.ItemsSource = stateSource;
            StatoPicker.SelectedIndex = selItemIndex;

            if (stato.ToLower() == "inviata")
            {
                OperatoriButton.IsVisible = false;
                StatoPicker.BackgroundColor = Color.FromHex("#5d9e00");
            }
            else if (stato.ToLower() == "accettata")
            {
                OperatoriButton.IsVisible = true;
                StatoPicker.BackgroundColor = Color.FromHex("#d4ba00");
            }
            else if (stato.ToLower() == "presa in carico")
            {
                OperatoriButton.IsVisible = true;
                StatoPicker.BackgroundColor = Color.FromHex("#01825b");
            }
            else if (stato.ToLower() == "in consegna")
            {
                OperatoriButton.IsVisible = true;
                StatoPicker.BackgroundColor = Color.FromHex("#00a674");
            }
            else if (stato.ToLower() == "rifiutata")
            {
                AnticipoLbl.TextColor = Color.Black;
                OperatoriButton.IsVisible = false;
                StatoPicker.BackgroundColor = Color.FromHex("#d6001a");
            }
            else if (stato.ToLower() == "evasa")
            {
                AnticipoLbl.TextColor = Color.FromHex("#0f0f0f");
                OperatoriButton.IsVisible = false;

                if(Configs.Whitelabel == "GARDARO" && IdAttivita == "2367"){
                    StatoPicker.BackgroundColor = Color.FromHex("#d60909");
                }else{
                    StatoPicker.BackgroundColor = Color.FromHex("#487a00");
                }

            }
            else if (stato.ToLower() == "fatturata")
            {
                AnticipoLbl.TextColor = Color.FromHex("#0f0f0f");
                OperatoriButton.IsVisible = false;
                StatoPicker.IsEnabled = false;
                StatoPicker.BackgroundColor = Color.FromHex("#303aff");
            }

            if (CurrentProd.operatori_select == null || CurrentProd.operatori_select.Count == 0)
            {
                OperatoriButton.IsVisible = false;
            }

            if (OperatoriLbl.IsVisible == true || OperatoriButton.IsVisible == true)
            {
                OperatoriStack.IsVisible = true;
            }
            else
            {
                OperatoriStack.IsVisible = false;
            }
        }
    }
}
