/*
 * Shows the details of one product reservation: the product name, the service date and time, the
 * custom fields with their answers, and the guest list. It fetches the event with the `get` action
 * of `api_evento.php`, stores it in `evento`, and then `LoadView` builds all labels in code on the
 * main thread. File-type fields become tappable links that open the file path outside the app.
 * `OpenGalleriaFoto` pushes the photo gallery page for the same reservation, passing the event
 * that was already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prometheus.Core;
using Prometheus.Navigation;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.Utils;

using Prometheus.FirstTheme.Resources;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Admin.Reservation;
using Newtonsoft.Json;
using Prometheus.UtilityPages.Core;

namespace Prometheus.Product {
    public partial class EventoPage : Valsaria.UI.Pages.BaseContentPage, Valsaria.UI.Pages.IRefreshablePage {
        
        private bool _loaded;
        /// <summary>
        /// Reservation key sent as `id_prenotazione_prodotto` and passed on to the gallery page.
        /// </summary>
        private string idPrenotazioneProdotto { get; set; }
        /// <summary>
        /// Set only by a successful response; `LoadView` and `OpenGalleriaFoto` both read it.
        /// </summary>
        private EventoP evento { get; set; }

        public EventoPage (string id_prenotazione_prodotto) {
            this.InitializeComponent();
            this.idPrenotazioneProdotto = id_prenotazione_prodotto;
            // Starts a load whenever the page appears while `_loaded` is false.
            DidAppear += (sender, e) => {
                if (!this._loaded) {
                    this.Refresh();
                }
            };
        }
        public void Refresh() {
            this.Refresh(true, false);
        }

        /// <summary>
        /// `LoadView` runs only after a successful response, and it is moved to the main thread
        /// because it creates and attaches views.
        /// </summary>
        public void Refresh(bool ShowLoader, bool fromPush = false) {
            Action<EventoHttpResponse> LoadContent = (response) => {
                Device.BeginInvokeOnMainThread(() => {
                    this.LoadView();
                });
            };
            this.LoadRequest(LoadContent, ShowLoader);
        }

        /// <summary>
        /// Load Request from API end-point
        /// </summary>
        private void LoadRequest(Action<EventoHttpResponse> completionCallBack = null, bool showLoader = true) {

            IsLoading = showLoader;
            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params["action"] = "get";
            Params["id_prenotazione_prodotto"] = this.idPrenotazioneProdotto;

            HttpHelper httpHelper = new HttpHelper();
            httpHelper.Get<EventoHttpResponse>("api_evento.php", Params);
            // When `Success` is 1, the event is stored and the view is rebuilt. Otherwise the
            // server's `Error` text is shown and the previous content stays.
            httpHelper.OnResult += async (sender, e) => {
                IsLoading = false;
                var args = (HttpHelperEventArgs<EventoHttpResponse>)e;
                EventoHttpResponse _response = args.response;
                if (_response.Success == 1) {
                    this.evento = _response.evento;
                    completionCallBack?.Invoke(_response);
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error", null), _response.Error, Valsaria.Resources.Strings.Get("Close", null), AlertKind.Error);
                    return;
                }
            };
            // Network or parsing failures hide the loader and show a generic error.
            httpHelper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Requires `evento` to be set. The service date is parsed with the current culture and
        /// shown as day/month/four-digit year, followed by a space and `orario`.
        /// </summary>
        private void LoadView() {
            this.ProdottoLbl.Text = evento.prodotto;
            DateTime dateValue = DateTime.Parse(evento.data_servizio);
            var pattern = "dd/MM/yyyy";
            this.DataLbl.Text = dateValue.ToString(pattern) +  " " + evento.orario;

            //campi
            this.FieldStack.Children.Clear();
            // The field section is filled and made visible only when at least one field exists.
            if (this.evento.campi != null && this.evento.campi.Count > 0) {
                foreach (var field in this.evento.campi) {
                    var FieldTotStyle = new StackLayout {
                        Padding = 0,
                    };
                    var FieldQuestStyle = new StackLayout {
                        Padding = new Thickness(25, 1),
                        Spacing = 1,
                    };
                    var FieldRispostaStyle = new StackLayout {
                        Padding = new Thickness(25, 1),
                        Spacing = 1,
                    };
                    // Field names are shown in upper case in bold. The font is given by name on
                    // iOS and by asset path plus family on Android; other platforms get the
                    // default font.
                    var FieldQuest = new Label {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = field.Name.ToUpper(),
                        FontSize = 12,
                        FontFamily = Device.RuntimePlatform == Device.iOS ?
                                     "Poppins-Bold" :
                                      Device.RuntimePlatform == Device.Android ?
                                      "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null,
                    };

                    // Stays true unless the field has attached files; in that case the file list
                    // takes the place of the plain answer label.
                    Boolean isAnswer = true;
                    //in base alla tipologia, vediamo come mostrare la risposta
                    if (field.Type == "file" || field.Type == "multifile") {
                        if ( field.Files != null &&  field.Files.Count > 0 )
                        {
                            isAnswer = false;
                            // Each file becomes its own label showing `valore`; a tap opens `path`
                            // through the system, and an invalid URI is caught and reported.
                            foreach (ElencoFiles file in field.Files) {
                                var fileLink = new Label {
                                    TextColor = Color.FromHex("#303030"),
                                    Text = file.valore,
                                    FontSize = 15,
                                    FontFamily = Device.RuntimePlatform == Device.iOS ?
                                                 "Poppins-Regular" :
                                                  Device.RuntimePlatform == Device.Android ?
                                                  "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                                };
                                var tapGestureAction = new TapGestureRecognizer();
                                tapGestureAction.Tapped += (object sender, EventArgs args) => {
                                    try {
                                        Device.OpenUri(new Uri(file.path));
                                    } catch (Exception ex) {
                                        Prometheus.DisplayUnknownError(ex);
                                    }
                                };

                                fileLink.GestureRecognizers.Add(tapGestureAction);
                                FieldRispostaStyle.Children.Add(fileLink);
                            }
                        }
                    }

                    // Date answers are rewritten to `dd/MM/yyyy`. If one cannot be parsed, it is
                    // left as the server sent it.
                    if (field.Type == "data" || field.Type == "native-data") {
                        try {
                            DateTime dateTimeAnswer = DateTime.Parse(field.Answer);
                            
                            field.Answer = dateTimeAnswer.ToString("dd/MM/yyyy");
                        } catch (Exception) {
                        }
                    }
                    var answer = field.Answer;
                    // Empty, null or whitespace answers are shown as ` - ` so the row never looks
                    // blank.
                    if (string.IsNullOrWhiteSpace(field.Answer)) {
                        answer = " - ";
                    }
                    var _labelAnswer = new Label {
                                        TextColor = Color.FromHex("#303030"),
                                        Text = answer,
                                        FontSize = 15,
                                        FontFamily = Device.RuntimePlatform == Device.iOS ?
                                                    "Poppins-Regular" :
                                                    Device.RuntimePlatform == Device.Android ?
                                                    "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                    };

                    FieldQuestStyle.Children.Add(FieldQuest);
                    // A field shows either its answer label or its file list, never both.
                    if ( isAnswer) {
                        FieldQuestStyle.Children.Add(_labelAnswer);
                    } else {
                        FieldQuestStyle.Children.Add(FieldRispostaStyle);
                    }
                    FieldTotStyle.Children.Add(FieldQuestStyle);

                    this.FieldStack.Children.Add(FieldTotStyle);
                }
                this.FieldStack.IsVisible = true;
            }


            //invitati
            this.InvitatiStack.Children.Clear();
            // The guest section, with an `INVITATI` heading, is added only when at least one guest
            // exists.
            if (this.evento.invitati != null && this.evento.invitati.Count > 0) {
                //titolo
                var InvitatiTotStyle = new StackLayout {
                    Padding = 0,
                };
                var InvitatiQuestStyle = new StackLayout {
                    Padding = new Thickness(25, 1),
                    Spacing = 1,
                };

                var TitoloInvitati = new Label {
                    TextColor = Color.FromHex("#303030"),
                    Text = "INVITATI",
                    FontSize = 16,
                    FontFamily = Device.RuntimePlatform == Device.iOS ?
                                "Poppins-Bold" :
                                Device.RuntimePlatform == Device.Android ?
                                "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null,
                };

                InvitatiQuestStyle.Children.Add(TitoloInvitati);
                InvitatiTotStyle.Children.Add(InvitatiQuestStyle);
                this.InvitatiStack.Children.Add(InvitatiTotStyle);

                // Each guest gets its own row with first and last name joined by a space; the
                // heading variables are reused for these rows.
                foreach (ReservationUser _invitato in this.evento.invitati) {
                    InvitatiTotStyle = new StackLayout {
                        Padding = 0,
                    };
                    InvitatiQuestStyle = new StackLayout {
                        Padding = new Thickness(25, 1),
                        Spacing = 1,
                    };

                    string _nomeCognome = _invitato.nome_utente + " " + _invitato.cognome_utente;

                    TitoloInvitati = new Label {
                        TextColor = Color.FromHex("#303030"),
                        Text = _nomeCognome,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == Device.iOS ?
                                    "Poppins-Regular" :
                                    Device.RuntimePlatform == Device.Android ?
                                    "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                    };

                    InvitatiQuestStyle.Children.Add(TitoloInvitati);
                    InvitatiTotStyle.Children.Add(InvitatiQuestStyle);
                    this.InvitatiStack.Children.Add(InvitatiTotStyle);
                }
                this.InvitatiStack.IsVisible = true;
            }

        }

        /// <summary>
        /// The gallery page gets the same reservation id plus the event loaded here.
        /// </summary>
        void OpenGalleriaFoto(object sender, EventArgs e) {
            EventoGalleriaFotoPage page = new EventoGalleriaFotoPage(this.idPrenotazioneProdotto, this.evento);
            ControllerPage.PushNewPage(page);
        }

    }
}
