/*
 * Lets the user pick a start date and then either deactivate or switch a booked product, depending
 * on Switch. GetThemedPopup builds a confirm and a cancel button, creates the FirstTheme popup
 * with the Switch flag and stores it in PopUpReturned. The confirm handler reads the selected date
 * from that popup and calls Deact. Deact sends the booking id, type, date and chosen action to the
 * API as a GET request, and closes the popup through OnDismiss when the server reports success.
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
    public class QuatarelDeact : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }

        public int Priority { get; set; }

        public string IdPrenotazioneProdotto { get; set; }

        public string Tipo { get; set; }
        /// <summary>
        /// true selects the switch_cohost action and false selects deact_cohost; the flag is also
        /// passed to the themed popup.
        /// </summary>
        public bool Switch { get; set; }

        public QuatarelDeact(string id_prenotazione_prodotto, string quatarel_tipo, bool is_switch = false)
        {
            this.IdPrenotazioneProdotto = id_prenotazione_prodotto;
            this.Tipo = quatarel_tipo;
            this.Switch = is_switch;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<Xamarin.Forms.Button>();

            var btnok = new Xamarin.Forms.Button();
            btnok.Text = "Conferma";
            btnok.BackgroundColor = Xamarin.Forms.Color.FromHex("#32a852");
            btnok.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btnok.Clicked += delegate (object sender, EventArgs e)
            {
                var data = ((FirstTheme.Popups.QuatarelDeact)this.PopUpReturned).SelectedStartingDate;
                // With no date selected the click is ignored, with no alert and no request.
                if (data != null)
                {
                    // A four-digit year followed by a two-digit month and day, separated by
                    // hyphens, in the form sent as the data parameter.
                    var formatdata = "yyyy-MM-dd";
                    Deact(data.Value.ToString(formatdata));
                    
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

            PopUpReturned = new FirstTheme.Popups.QuatarelDeact(list, Switch);
                    
            
            return PopUpReturned;
        }

        /// <summary>
        /// async void: the server reply arrives through the helper's events, so callers cannot
        /// await the outcome.
        /// </summary>
        public async void Deact(string data)
        {
            //Chiamata per disattivare o switchare 


            try
            {
                // The request is built and started with no await, so the catch blocks below see
                // only failures raised here; the OnResult and OnError handlers run later, outside
                // this try.
                var param = new Dictionary<string, string>();

                param["id_prenotazioni_prodotti"] = IdPrenotazioneProdotto;
                param["tipo_quatarel"] = Tipo;
                param["data"] = data;
                if (Switch)
                {
                    param["action"] = "switch_cohost";
                }
                else
                {
                    param["action"] = "deact_cohost";
                }


                var helper = new HttpHelper();

                helper.Get<Valsaria.Utils.HttpResponse>("api_quatarel.php", param, null, true);
                helper.OnResult += (sender, e) =>
                {
                    var a = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e;
                    var resp = a.response;
                    // On failure the server's Error text is shown and the popup stays open for
                    // another attempt.
                    if (resp.Success == 1)
                    {
                        if (this.PopUpReturned.OnDismiss != null)
                        {
                            this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // Shown when the server reported success but nothing is subscribed to
                            // OnDismiss, so the popup cannot close.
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
