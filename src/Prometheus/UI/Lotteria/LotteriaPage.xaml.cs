/*
 * Shows the current lottery and lets the user play one number on it. Every time the page appears,
 * Refresh asks api_lotteria.php for get_lottery and fills in the labels, the image, the number
 * picker with a new RegolamentoView, the draw and played-number state, and the history list.
 * Refresh also stores idLotteria, CanPlay, minimum_purchase and regolamentoView; the send path
 * later reads them. SendButtonClicked checks, in order, that a number is selected, that the rules
 * are accepted and that CanPlay is set. HandleConfirmNumber then asks for confirmation and sends
 * save_number, and on success replaces the root with a fresh LotteriaPage, which reloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Resources;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.UI.Lotteria.Core;
using Prometheus.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.UI.Lotteria
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LotteriaPage : Valsaria.UI.Pages.BaseContentPage
    {
        /// <summary>
        /// Set from LotteriaEntity's NumberSelectedEvent; while it is still the default 0,
        /// SendButtonClicked treats no number as chosen.
        /// </summary>
        public int numeroSelezionato { get; set; }
        public String idLotteria { get; set; }
        public bool CanPlay { get; set; }
        public double minimum_purchase { get; set; }

        /// <summary>
        /// Replaced on each Refresh that returns numbers, so the send path always checks the switch
        /// of the view currently shown.
        /// </summary>
        RegolamentoView regolamentoView { get; set; }

        bool privacyShown { get; set; } = false;

        public LotteriaPage()
        {
            InitializeComponent();

            LotteriaEntity.NumberSelectedEvent += (sender, args) =>
            {
                numeroSelezionato = LotteriaEntity.NumberSelected;
            };

            // Refresh runs on every appearance, not only the first, so coming back to the page
            // refetches and rebuilds all content.
            DidAppear += (sender, args) =>
            {
                Refresh();
            };
        }

        /// <summary>
        /// The catch blocks only reset IsLoading so the loading state does not stay on. The server
        /// result is handled in the OnResult and OnError handlers attached below.
        /// </summary>
        public void Refresh()
        {
            try
            {
                IsLoading = true;
                var dictionaryParams = new Dictionary<string, string>();

                dictionaryParams["action"] = "get_lottery";

                HttpHelper helper = new HttpHelper();
                helper.Get<LotteriaNumeriHttpResponse>("api_lotteria.php", dictionaryParams, null);
                helper.OnResult += async (object sender, EventArgs e) =>
                {
                    var response = ((Valsaria.Utils.HttpHelperEventArgs<LotteriaPage.LotteriaNumeriHttpResponse>)e).response;
                    // When Success is not 1, or lotteria is null, IsLoading is reset in the else
                    // branches below, and a failure shows the server's error.
                    if (response.Success == 1)
                    {
                        if (response.lotteria != null)
                        {
                            CanPlay = response.lotteria.can_play;

                            minimum_purchase = response.lotteria.minimum_purchase;

                            Title = response.lotteria.titolo;
                            TitleLbl.Text = response.lotteria.titolo;

                            // Uses Xamarin.Forms' implicit conversion from string to ImageSource.
                            // Any exception from it is swallowed, so a bad image value does not
                            // stop the rest of the page from filling in.
                            try
                            {
                                if (!String.IsNullOrWhiteSpace(response.lotteria.image))
                                {
                                    image.IsVisible = true;
                                    image.Source = (Xamarin.Forms.ImageSource)response.lotteria.image;
                                }
                            }
                            catch
                            {

                            }


                            TestoLbl.Text = response.lotteria.testo;
                            // DateTime.Parse uses the current culture. In the format, "/" is the
                            // culture's date separator, so the separator shown can differ from a
                            // slash.
                            InizioLbl.Text = Strings.Get("gioco_open") + " " + DateTime.Parse(response.lotteria.data_inizio).ToString("dd/MM/yyyy HH:mm");
                            FineLbl.Text = Strings.Get("gioco_close") + " " + DateTime.Parse(response.lotteria.data_fine).ToString("dd/MM/yyyy HH:mm");

                            // When the minimum is zero or less, MinAmountLbl is left with whatever
                            // text it already had.
                            if (response.lotteria.minimum_purchase > 0)
                            {
                                MinAmountLbl.Text = Strings.Get("minimum_purchase") + Prometheus.NumberFormat(minimum_purchase);
                            }

                            // When the actual draw timestamp equals this zero value, the planned
                            // draw date is shown as a date only. Otherwise the actual draw is
                            // shown with its time.
                            if (response.lotteria.data_estrazione_effettiva == "0000-00-00 00:00:00")
                            {
                                EstrazioneLbl.Text = Strings.Get("gioco_estrazione") + " " + DateTime.Parse(response.lotteria.data_estrazione).ToString("dd/MM/yyyy");
                            }
                            else
                            {
                                EstrazioneLbl.Text = Strings.Get("gioco_estrazione") + " " + DateTime.Parse(response.lotteria.data_estrazione_effettiva).ToString("dd/MM/yyyy HH:mm");
                            }

                            idLotteria = response.lotteria.id;

                            // A positive numeric prize takes precedence over premio_testo. If
                            // neither is set, PremioLbl keeps its earlier text and colour.
                            if (response.lotteria.premio > 0)
                            {
                                PremioLbl.Text = Strings.Get("premio_") + " " + Prometheus.NumberFormat(response.lotteria.premio) + " " + Strings.Get("sul_buono");
                                PremioLbl.TextColor = Color.Green;
                            }
                            else if (!string.IsNullOrWhiteSpace(response.lotteria.premio_testo))
                            {
                                PremioLbl.Text = Strings.Get("premio_") + " " + response.lotteria.premio_testo;
                                PremioLbl.TextColor = Color.Green;
                            }
                            // Assigned before the null check, so a response without numbers also
                            // passes null to LotteriaEntity.
                            LotteriaEntity.NumberList = response.numeri;


                            // The presence of numeri alone decides whether the playing controls,
                            // including SendButton, are shown. SendButtonClicked relies on this,
                            // because regolamentoView is only created in this branch.
                            if (response.numeri != null)
                            {
                                // Cleared first so repeated refreshes replace the previous
                                // RegolamentoView instead of stacking another one.
                                RegolamentoStack.Children.Clear();
                                RegolamentoStack.IsVisible = true;

                                regolamentoView = new RegolamentoView(response.lotteria.regolamento);
                                regolamentoView.IsRegisterDisclaimer = true;
                                RegolamentoStack.Children.Add(regolamentoView);

                                SendButton.IsVisible = true;
                                LotteriaEntity.IsVisible = true;
                                GiocaLbl.IsVisible = true;
                                GiocaLbl.Text = Strings.Get("select_numero");
                                GiocaLbl.TextColor = Color.Red;

                                await Task.Delay(200);
                            }
                            else
                            {
                                RegolamentoStack.IsVisible = false;
                                SendButton.IsVisible = false;
                                LotteriaEntity.IsVisible = false;
                                GiocaLbl.IsVisible = false;
                            }

                            // Any value other than the string "0" shows the drawn number. Whether
                            // the user won is decided by plain string equality with
                            // numero_giocato.
                            if (response.lotteria.numero_estratto != "0")
                            {
                                EstrazioneStack.IsVisible = true;

                                VincitoreLbl.IsVisible = true;

                                VincitoreLbl.TextColor = Color.Green;

                                VincitoreLbl.Text = Strings.Get("numero_win_") + " " + response.lotteria.numero_estratto;

                                //verificare se sei tu il vincitore è eviedenziare con rosso il testo
                                if (!String.IsNullOrWhiteSpace(response.lotteria.numero_giocato) && response.lotteria.numero_giocato == response.lotteria.numero_estratto)
                                {
                                    // For example, played "12" and drawn "12" show the win label,
                                    // but "07" against "7" does not, because the comparison is on
                                    // strings.
                                    HaivintoLbl.IsVisible = true;

                                    HaivintoLbl.TextColor = Color.Red;
                                    HaivintoLbl.Text = Strings.Get("u_win") + "!!";
                                }
                                else
                                {
                                    HaivintoLbl.IsVisible = false;
                                }


                            }
                            else
                            {
                                EstrazioneStack.IsVisible = false;
                                VincitoreLbl.IsVisible = false;
                            }


                            //se c'è stata una giocata inserisce la lbl 

                            if (!String.IsNullOrWhiteSpace(response.lotteria.numero_giocato))
                            {
                                // The stack is also made visible here, so a played number is shown
                                // even before any number has been drawn.
                                EstrazioneStack.IsVisible = true;

                                GiocataLbl.Text = Strings.Get("number_played") + " " + response.lotteria.numero_giocato;

                                GiocataLbl.TextColor = Color.Red;
                                GiocataLbl.IsVisible = true;


                            }
                            else
                            {
                                GiocataLbl.IsVisible = false;
                            }

                            //storico
                            if (response.lotterie_storico != null)
                            {
                                // Rebuilt from scratch on each refresh, one StoricoView per entry.
                                // An empty list shows the heading with no entries, and a null list
                                // hides the whole section.
                                StoricoStack.Children.Clear();
                                StoricoLayout.IsVisible = true;
                                StoricoLbl.Text = Strings.Get("storico_lotterie");

                                foreach (var lotteria in response.lotterie_storico)
                                {
                                    var StoricoView = new StoricoView(lotteria);
                                    StoricoStack.Children.Add(StoricoView);
                                }
                            }
                            else
                            {
                                StoricoLayout.IsVisible = false;
                            }



                            IsLoading = false;
                        }
                        else
                        {
                            IsLoading = false;
                        }
                    }
                    else
                    {
                        IsLoading = false;
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), "", Valsaria.Utils.AlertKind.Error);
                    }
                };

                // Resets IsLoading and shows a generic error for a failed request. It is separate
                // from the server-reported failure handled above.
                helper.OnError += async (sender, e) =>
                {
                    {
                        IsLoading = false;
                        await Prometheus.DisplayUnknownError(e);
                    }
                };
            }
            catch (Valsaria.Errors.HttpResponseException http)
            {
                IsLoading = false;
                return;
            }
            catch (Exception ex)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and show only the first failing warning. For example, with
        /// number 7 selected and the rules accepted but CanPlay false, the minimum-purchase warning
        /// appears and nothing is sent.
        /// </summary>
        void SendButtonClicked(object sender, EventArgs e)
        {
            if (numeroSelezionato > 0)
            {
                // Relies on Refresh having created regolamentoView, which happens only when the
                // response had numbers, the same case in which SendButton is made visible.
                if (regolamentoView.RegolamentoAccepted)
                {

                    // CanPlay and minimum_purchase come from the last Refresh, so this client-side
                    // check reflects the state at load time.
                    if (CanPlay)
                    {
                        HandleConfirmNumber(numeroSelezionato);
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), Strings.Get("minimum_purchase") + Prometheus.NumberFormat(minimum_purchase), Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                    }
                }
                else
                {
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), Strings.Get("accept_rules"), Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                }
            }
            else
            {
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), Strings.Get("seleziona_numero"), Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Work continues inside the alert and HTTP
        /// callbacks after SendButtonClicked has returned.
        /// </summary>
        async void HandleConfirmNumber(int numeroSelezionato)
        {
            // The request goes ahead only when the confirm choice makes DisplayAlert return true.
            if (await Prometheus.DisplayAlert(Strings.Get("numero_selected_") + " " + numeroSelezionato.ToString(), "", Strings.Get("conferma"), Strings.Get("annulla"), Valsaria.Utils.AlertKind.Success))
            {
                // The save request is built inside the first callback given to CheckLogin. The
                // second callback only reloads the page as a new root.
                GenericHelpers.CheckLogin(() =>
                {
                    IsLoading = true;
                    var dictionaryParams = new Dictionary<string, string>();
                    dictionaryParams["action"] = "save_number";
                    dictionaryParams["numero"] = numeroSelezionato.ToString();
                    // Taken from the last successful Refresh; it identifies which lottery the
                    // number is saved against.
                    dictionaryParams["id_lotteria"] = idLotteria;

                    HttpHelper helper = new HttpHelper();
                    helper.Get<LotteriaNumeriHttpResponse>("api_lotteria.php", dictionaryParams, null);
                    helper.OnResult += async (object sender, EventArgs e) =>
                    {
                        var response = ((Valsaria.Utils.HttpHelperEventArgs<LotteriaPage.LotteriaNumeriHttpResponse>)e).response;
                        // The same response type as get_lottery is reused here, but only Success,
                        // ErrorCode and Error are read.
                        if (response.Success == 1)
                        {
                            IsLoading = false;
                            // A new LotteriaPage is pushed as root after the success alert, so the
                            // fresh page runs Refresh on appearing and shows the played number.
                            if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), Strings.Get("play_ok"), Valsaria.Resources.Strings.Get("Close"), "", Valsaria.Utils.AlertKind.Success))
                            {
                                //OK
                                ControllerPage.PushNewRootPage(new LotteriaPage());
                            }

                        }
                        else
                        {
                            IsLoading = false;
                            // For this error code, the minimum amount stored by Refresh is shown
                            // instead of the server's message. Any other failure shows
                            // response.Error.
                            if (response.ErrorCode == "minimum_purchase")
                            {
                                if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), Strings.Get("minimum_purchase") + Prometheus.NumberFormat(minimum_purchase), Valsaria.Resources.Strings.Get("Close"), "", Valsaria.Utils.AlertKind.Generic))
                                {
                                }
                            }
                            else
                            {
                                if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), "", Valsaria.Utils.AlertKind.Error))
                                {
                                }
                            }
                        }
                    };

                    // Network or unexpected failures of the save request reset IsLoading and show
                    // a generic error, the same as in Refresh.
                    helper.OnError += async (sender, e) =>
                    {
                        {
                            IsLoading = false;
                            await Prometheus.DisplayUnknownError(e);
                        }
                    };
                }, true, () =>
                {
                    ControllerPage.PushNewRootPage(new LotteriaPage());
                }, "");

            }
        }

        /// <summary>
        /// Holds the result fields of a request to api_lotteria.php. The base HttpResponse supplies
        /// the Success, Error and ErrorCode values read by both handlers.
        /// </summary>
        public class LotteriaNumeriHttpResponse : Valsaria.Utils.HttpResponse
        {
            public List<NumeroDaEstrarre> numeri { get; set; }
            public LotteriaClass lotteria { get; set; }
            public List<LotteriaClass> lotterie_storico { get; set; }
        }

        /// <summary>
        /// Dates and numbers are kept as strings. Dates are parsed only when displayed, and
        /// numero_estratto and numero_giocato are compared as text.
        /// </summary>
        public class LotteriaClass
        {
            public String id { get; set; }
            public String titolo { get; set; }
            public String testo { get; set; }
            public string regolamento { get; set; }
            public String data_inizio { get; set; }
            public String data_fine { get; set; }
            public String data_estrazione { get; set; }
            public String data_estrazione_effettiva { get; set; }
            public String numero_estratto { get; set; }

            /// <summary>
            /// Decimal; any value above zero is shown formatted instead of premio_testo.
            /// </summary>
            public decimal premio { get; set; }
            public string premio_testo { get; set; }
            public String numero_giocato { get; set; }
            public String data_giocata { get; set; }

            /// <summary>
            /// Copied to the page's minimum_purchase on each Refresh; above zero it is also shown
            /// in MinAmountLbl.
            /// </summary>
            public double minimum_purchase { get; set; }
            public string image { get; set; }

            /// <summary>
            /// Copied to CanPlay on each Refresh; SendButtonClicked refuses to send while it is
            /// false.
            /// </summary>
            public bool can_play { get; set; }
        }
    }
}
