/*
 * Collects a vote from 5 to 10 and a comment for a booked product and sends them to the API.
 * GetThemedPopup builds a save and a cancel button, sets a fixed instruction text and creates the
 * FirstTheme popup from the title, text and image. It stores that popup in PopUpReturned, and the
 * save handler validates the vote read from it before calling DaiVoto. DaiVoto sends the booking,
 * user, vote type, vote and comment as a GET request and closes the popup through OnDismiss on
 * success.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Popups
{
    public class QuatarelVoto : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }

        public int Priority { get; set; }

        public string IdPrenotazioneProdotto { get; set; }

        public string VotoTipo { get; set; }
        public string Titolo { get; set; }

        /// <summary>
        /// The constructor does not set this; GetThemedPopup overwrites it with a fixed instruction
        /// before building the themed popup.
        /// </summary>
        public string Testo { get; set; }
        public string IdUtente { get; set; }
        public string Immagine { get; set; }

        public QuatarelVoto(string id_prenotazione_prodotto, string voto_tipo, string id_utente, string immagine, string titolo)
        {
            this.IdPrenotazioneProdotto = id_prenotazione_prodotto;
            this.VotoTipo = voto_tipo;
            this.IdUtente = id_utente;
            this.Titolo = titolo;
            this.Immagine = immagine;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<Xamarin.Forms.Button>();

            var btnok = new Xamarin.Forms.Button();
            btnok.Text = "Salva";
            btnok.BackgroundColor = Xamarin.Forms.Color.FromHex("#32a852");
            btnok.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btnok.Clicked += delegate (object sender, EventArgs e)
            {
                var voto = ((FirstTheme.Popups.QuatarelVoto)this.PopUpReturned).Voto;
                var commento = ((FirstTheme.Popups.QuatarelVoto)this.PopUpReturned).Commento;
                int voto_int;
                // The vote arrives as text; anything that does not parse as an integer, such as ""
                // or "7.5", gets the "Specifica un Voto" alert.
                bool isParsable = Int32.TryParse(voto, out voto_int);
                if (isParsable)
                {
                    // The range check is inclusive: 5 and 10 pass, while 4 and 11 get the range
                    // alert.
                    if (voto_int >= 5 && voto_int <= 10)
                    {
                        // A comment is required only for votes of 7 or less: 8 with an empty
                        // comment is sent, while 6 with an empty or whitespace-only comment gets
                        // the comment alert.
                        if(voto_int > 7 || (voto_int <= 7 && !String.IsNullOrWhiteSpace(commento)))
                        {
                            // The text is sent as typed, not as the parsed number; TryParse also
                            // accepts forms such as "+8" or " 8", which then reach the server
                            // unchanged.
                            DaiVoto(voto, commento);
                        }
                        else
                        {
                            Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), "Specifica un commento", "OK", Valsaria.Utils.AlertKind.Error);
                        }
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), "Specifica un numero da 5 a 10", "OK", Valsaria.Utils.AlertKind.Error);
                    }
                }
                else
                {
                    Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), "Specifica un Voto", "OK", Valsaria.Utils.AlertKind.Error);
                }
            };
            list.Add(btnok);

            var btncancel = new Xamarin.Forms.Button();
            btncancel.Text = "Annulla";
            btncancel.BackgroundColor = Xamarin.Forms.Color.FromHex("#c4241b");
            btncancel.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btncancel.Clicked += delegate (object sender, EventArgs e)
            {
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
            };
            list.Add(btncancel);
            // This fixed text replaces any earlier Testo each time the popup is built.
            this.Testo = "Dai un voto da 5 a 10 stelline e inserisci un commento";
            PopUpReturned = new FirstTheme.Popups.QuatarelVoto(list,Titolo, Testo, Immagine);
                    
            
            return PopUpReturned;
        }

        /// <summary>
        /// Results arrive through the helper's events; callers cannot await this async void method.
        /// </summary>
        public async void DaiVoto(string voto, string commento)
        {
            try
            {
                // No await runs inside this try, so only errors raised while building and starting
                // the request reach the catch blocks; the event handlers run later.
                var param = new Dictionary<string, string>();

                param["id_prenotazioni_prodotti"] = IdPrenotazioneProdotto;
                param["id_utente"] = IdUtente;
                param["voto_tipo"] = VotoTipo;
                param["voto"] = voto;
                param["commento"] = commento;
                param["action"] = "voto";

                var helper = new HttpHelper();

                helper.Get<Valsaria.Utils.HttpResponse>("api_quatarel.php", param, null, true);
                helper.OnResult += (sender, e) =>
                {
                    var a = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e;
                    var resp = a.response;
                    // Success 1 closes the popup; any other value shows the server's Error text
                    // and leaves the popup open.
                    if (resp.Success == 1)
                    {
                        if (this.PopUpReturned.OnDismiss != null)
                        {
                            this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            Prometheus.DisplayUnknownError();
                        }
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), resp.Error, Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                    }
                };

                helper.OnError += async (sender, e) =>
                {
                    await Prometheus.DisplayUnknownError(e);
                };
            }
            catch (HttpResponseException x)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(x.Message, x);
            }
            catch (Exception x)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(x);
            }
        }



    }
}
