/*
 * Displays one instant-win game fetched by id, and lets the user start playing once the rules are
 * accepted. Refresh sends a get_instantwin request. Its result handler stores the play flag and
 * the remaining plays. It also fills the title, text, prize list, spend list, closing date and a
 * fresh RegolamentoView, then clears the loading state. SendButtonClicked uses the stored values
 * and the rules view's acceptance to choose between a play prompt, one of two notices, or a rules
 * warning. A confirmed prompt opens the slot page for the same id.
 */
using System;
using System.Collections.Generic;
using Valsaria;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Utils;
using Valsaria.Utils;
using Valsaria.Errors;
using Prometheus.UI.Lotteria.Core;
using Prometheus.Navigation;
using Prometheus.UI.InstantWin.Core;
using Valsaria.UI.Pages;

namespace Prometheus.UI.InstantWin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstantWinPage : BaseContentPage
    {
        /// <summary>
        /// Payload of get_instantwin; the headings and texts for the prize and spend sections come
        /// beside the game object rather than inside it.
        /// </summary>
        public class InstantWinHttpResponse : HttpResponse
        {
            public InstantWinClass instant_win { get; set; }
            public string premi_lbl { get; set; }
            public string premi_txt { get; set; }
            public string giocate_lbl { get; set; }
            public string giocate_txt { get; set; }
        }

        /// <summary>
        /// Game data as sent by the server; of the two dates, only al is parsed.
        /// </summary>
        public class InstantWinClass
        {
            public string id { get; set; }
            public string titolo { get; set; }
            public string testo { get; set; }
            public string regolamento { get; set; }
            public string dal { get; set; }
            public string al { get; set; }
            public string image { get; set; }
            public List<PremioWinClass> premi { get; set; }
            public List<GiocateWinClass> n_giocate { get; set; }
            /// <summary>
            /// can_play and giocate_restanti are copied into CanPlay and Giocate, which decide what
            /// the send button does.
            /// </summary>
            public bool can_play { get; set; }
            public int giocate_restanti { get; set; }

        }

        /// <summary>
        /// One prize; premio is an amount string, passed both to NumberFormat and to PremioPage.
        /// </summary>
        public class PremioWinClass
        {
            public string id { get; set; }
            public string numero { get; set; }
            public string premio { get; set; }
            public string id_premio { get; set; }
            public string premio_testo { get; set; }
            public string image { get; set; }

        }

        /// <summary>
        /// One spend tier: the spend amount and how many plays it gives, both as strings.
        /// </summary>
        public class GiocateWinClass
        {
            public string spesa { get; set; }
            public string numero_giocate { get; set; }

        }

        /// <summary>
        /// Sent as id_instant_win in every request and passed on to the slot page.
        /// </summary>
        public string idIstantWin { get; set; }

        /// <summary>
        /// Last value received from the server; read by SendButtonClicked.
        /// </summary>
        public bool CanPlay { get; set; }

        public int Giocate { get; set; }

        /// <summary>
        /// Replaced on each successful refresh; SendButtonClicked reads its acceptance flag.
        /// </summary>
        private RegolamentoView regolamentoView { get; set; }

        private bool privacyShown { get; set; }

        public InstantWinPage(string id_instant_win)
        {
            InitializeComponent();

            idIstantWin = id_instant_win;


            // Fetches again on every appearance, not just the first, so the remaining plays and
            // prizes reflect the latest server state.
            this.DidAppear += (sender, args) =>
            {


                Refresh();

            };

        }

        public void Refresh()
        {
            try
            {
                // Cleared again by the failure branch, by the error handler, by the catch blocks,
                // or after a game is shown.
                IsLoading = true;

                Dictionary<string, string> values = new Dictionary<string, string>();

                values["action"] = "get_instantwin";
                values["id_instant_win"] = idIstantWin;

                // A new helper per call, so each refresh has its own result and error handlers.
                HttpHelper HttpHelper = new HttpHelper();
                HttpHelper.Get<InstantWinHttpResponse>("api_instant_win.php", values, null, true);
                HttpHelper.OnResult += async (sender, e) =>
                {


                    // The event args are cast to the typed variant that matches the
                    // Get<InstantWinHttpResponse> request.
                    HttpHelperEventArgs<InstantWinHttpResponse> args = (HttpHelperEventArgs<InstantWinHttpResponse>)e;
                    InstantWinHttpResponse response = args.response;

                    // A Success other than 1 clears the loading state and shows the server's error.
                    if (response.Success == 1)
                    {
                        if (response.instant_win != null)
                        {
                            CanPlay = response.instant_win.can_play;
                            Giocate = response.instant_win.giocate_restanti;

                            Title = response.instant_win.titolo;


                            // The image is made visible only when a non-blank source arrives, and
                            // failures while setting it are ignored.
                            try
                            {
                                if(!string.IsNullOrWhiteSpace(response.instant_win.image))
                                {
                                    image.IsVisible = true;
                                    image.Source = response.instant_win.image;
                                }
                                    
                            }
                            catch { }

                            TitleLbl.Text = response.instant_win.titolo;
                            TestoLbl.Text = response.instant_win.testo;
                            PremiLbl.Text = response.premi_lbl;
                            PremiTxt.Text = response.premi_txt;

                            // Clearing first keeps repeated refreshes from stacking duplicate
                            // prize views.
                            PremiStack.Children.Clear();
                            if (response.instant_win.premi != null)
                            {
                                foreach (var item in response.instant_win.premi)
                                {
                                    PremiView itemview = new PremiView(item);
                                    PremiStack.Children.Add(itemview);
                                }
                            }

                            GiocateLbl.Text = response.giocate_lbl;
                            GiocateTxt.Text = response.giocate_txt;

                            // Same reason as the prize list: each refresh rebuilds the spend tiers
                            // from scratch.
                            GiocateStack.Children.Clear();
                            if (response.instant_win.n_giocate != null)
                            {
                                foreach (var item in response.instant_win.n_giocate)
                                {
                                    GiocateView itemview = new GiocateView(item);
                                    GiocateStack.Children.Add(itemview);
                                }
                            }

                            // A missing or malformed closing date leaves the label empty.
                            DateTime fine;
                            // TryParse uses the current culture, and the date is shown as
                            // day/month/year without a time.
                            FineLbl.Text = DateTime.TryParse(response.instant_win.al, out fine) ? "Chiusura Giocate il: "+fine.ToString("dd/MM/yyyy") : "";
                            // The button appears only after a game has loaded, so regolamentoView
                            // is set before it can be tapped.
                            SendButton.IsVisible = true;

                            RegolamentoStack.IsVisible = true;
                            RegolamentoStack.Children.Clear();

                            // A new rules view replaces the previous one, and SendButtonClicked
                            // reads acceptance from this newest instance.
                            regolamentoView = new RegolamentoView(response.instant_win.regolamento);
                            regolamentoView.IsRegisterDisclaimer = true;
                            RegolamentoStack.Children.Add(regolamentoView);

                            IsLoading = false;
                        }
                        else
                        {
                            // A successful response without a game hides the whole content area.
                            GeneralStack.IsVisible = false;
                        }
                    }
                    else
                    {
                        IsLoading = false;
                        await Prometheus.DisplayError(response.Error);
                    }
                };

                // Transport failures clear the loading state and show a generic error built from
                // the event args.
                HttpHelper.OnError += async (sender, e) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);

                };
            }
            catch (HttpResponseException ex)
            {
                // An exception while building or sending the request only clears the loading
                // state; no message is shown.
                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
            }
        }

        async void SendButtonClicked(object sender, System.EventArgs e)
        {
            if (regolamentoView.RegolamentoAccepted)
            {
                bool play = false;

                // Example: CanPlay true and Giocate 3 gives the play prompt; Giocate 0 gives the
                // no-plays notice whatever CanPlay is; CanPlay false with Giocate 2 gives the
                // game-not-active notice.
                if (CanPlay && Giocate > 0)
                    play = await Prometheus.DisplayAlert("😃 Hai n."+Giocate.ToString()+ " giocate a disposizione", "Tenta subito la fortuna!", "GIOCA", "", AlertKind.Undefined);
                else if(Giocate == 0)
                    await Prometheus.DisplayAlert("😟 Non hai giocate disponibili", "Effettua una spesa per giocare!", "","CHIUDI", AlertKind.Undefined);
                else
                    await Prometheus.DisplayAlert("😟 Il Gioco non è attivo", "", "", "CHIUDI", AlertKind.Undefined);


                // play is assigned only by the first prompt, so the two notices never open the
                // slot page.
                if (play)
                {
                    global::Prometheus.SlotMachine.Core.SlotHelper.OpenSlotPage(idIstantWin);
                }

            }
            else
            {
                // Without accepted rules, neither the play state nor the remaining plays is
                // checked.
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), "Devi leggere e accettare il Regolamento", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);

            }
        }
    }
}
