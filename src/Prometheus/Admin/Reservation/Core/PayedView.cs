/*
 * A switch that lets the user mark one payment field of a reservation as paid and sends that
 * change to the server. Toggling the switch posts the field name held in _kind, the value "1" or
 * "0" and the reservation id. On success the matching field of Res is updated, the switch is
 * locked and an alert may report loyalty points. On failure the switch is flipped back, with
 * skipUpdate set first so that the flip does not send another request.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation.Core
{
    [Obsolete]
    public partial class PayedView : ContentView
    {
        string _kind { get; set; }
        /// <summary>
        /// Set just before the switch is changed from code, so the Toggled handler ignores that one
        /// event and then clears the flag.
        /// </summary>
        bool skipUpdate = false;
        public Reservation Res { get; set; }
        bool IsToggled
        {
            get
            {
                return PayedSwitch.IsToggled;
            }
            set
            {
                PayedSwitch.IsToggled = value;
            }
        }

        public PayedView(string kind, string paymentText, Reservation res, bool isToggled = false)
        {
            InitializeComponent();

            _kind = kind;
            Res = res;
            // The initial state is applied before the Toggled handler is attached, so building the
            // view sends no request.
            IsToggled = isToggled;
            PaymentLabel.Text = paymentText;
            // A switch that starts on cannot be turned off from this view.
            PayedSwitch.IsEnabled = !isToggled;

            PayedSwitch.Toggled += (object sender, ToggledEventArgs args) => {
                if (skipUpdate)
                {
                    skipUpdate = false;
                    return;
                }

                if (args.Value) SendStatusUpdate("1");
                else SendStatusUpdate("0");
            };


        }

        void SendStatusUpdate(string requestedState)
        {
            Prometheus.AppIsLoading = true;
            var prenotationHelp = new HttpHelper();
            var dict = new Dictionary<string, string>();

            // The server receives the field name from _kind, so the same view serves more than one
            // payment field.
            dict["campo"] = _kind;
            dict["valore"] = requestedState;
            dict["id_prenotazione"] = Res.id;

            prenotationHelp.Post<ChangeProductStateHttpResponse>("api_azienda_aggiorna_prenotazione.php", null, dict);

            prenotationHelp.OnResult += delegate (object sender, EventArgs e)
            {
                var eventArgs = e as HttpHelperEventArgs<ChangeProductStateHttpResponse>;
                var data = eventArgs.response;
                Prometheus.AppIsLoading = false;
                // Only when Success is 1 is the in-memory reservation changed; any other value
                // counts as a rejection.
                if (data.Success == 1)
                {
                    // Aggiorno lo stato anche dell'oggetto in memoria
                    if (_kind == "pagato_anticipo")
                        Res.pagato_anticipo = requestedState;
                    else if (_kind == "pagato")
                        Res.pagato = requestedState;
                    // The switch is locked after any accepted change, whether it was turned on or
                    // off.
                    PayedSwitch.IsEnabled = false;

                    if (data.success_punti == 1)
                    {
                        if (!String.IsNullOrWhiteSpace(data.punti_guadagnati_netti) && !String.IsNullOrWhiteSpace(data.punti_guadagnati) && !String.IsNullOrWhiteSpace(data.punti_disponibili))
                        {
                            // When the net credited points differ from the gross points, the alert
                            // shows both amounts and the available balance.
                            if (data.punti_guadagnati_netti != data.punti_guadagnati)
                            {
                                Prometheus.DisplayAlert("Attenzione", "I Punti tessera da accreditare sarebbero " + data.punti_guadagnati + " ma causa la tua disponibilità limitata sono stati accreditati solo " + data.punti_guadagnati_netti + " punti. La tua attuale disponibilità punti è " + data.punti_disponibili, "Continua");
                            }
                            else
                            {
                                if (!String.IsNullOrWhiteSpace(data.punti_disponibili))
                                {
                                    Prometheus.DisplayAlert("Attenzione", "La tua attuale disponibilità punti è " + data.punti_disponibili, "Continua");
                                }
                            }
                        }
                    }
                    else
                    {
                        // When success_punti is not 1, the alert shows a balance of 0.
                        Prometheus.DisplayAlert("Attenzione", "La tua attuale disponibilità punti è 0", "Continua");
                    }

                }
                else
                {
                    skipUpdate = true;
                    // Flips the switch back: a request for "1" restores off, and a request for "0"
                    // restores on.
                    IsToggled = requestedState == "1" ? false : true;
                    Prometheus.DisplayAlert("Errore", "Si è verificato un errore nel cambio di stato di questa prenotazione.", "Chiudi", AlertKind.Error);
                }             
            };

            // A failed request is handled like a rejected one, and the loading flag is cleared
            // here as well.
            prenotationHelp.OnError += delegate {
                skipUpdate = true;
                IsToggled = requestedState == "1" ? false : true;
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayAlert("Errore", "Si è verificato un errore nel cambio di stato di questa prenotazione.", "Chiudi", AlertKind.Error);
            };
        }
    }

}
