/*
 * Shows a reservation in a list and lets an admin assign it to one of its users, picked from an
 * action sheet. The cell keeps the reservation from its binding context. The click handler maps
 * numbered labels to user ids, and Assign posts the chosen id with the reservation id. The loading
 * flag is set before the request and cleared in both the result and error handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Prometheus.Core.Utils;
using Valsaria.Utils;
using Valsaria.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static Prometheus.Core.Utils.HttpHelper;
using Newtonsoft.Json.Linq;
namespace Prometheus.Admin.Reservation.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationCell : ViewCell
    {
        private Reservation _currentRes{ get; set; }
        public ReservationCell()
        {
            InitializeComponent();

            BindingContextChanged += (sender,args) => 
            {
                // When the new context is null or of another type, the previous reservation stays
                // in place.
                if (BindingContext != null && BindingContext is Reservation)
                {
                    _currentRes = (Reservation)BindingContext;
                }
            };

        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {

            // With no reservation bound or no users on it, there is nothing to offer.
            if (_currentRes == null || _currentRes.utenti == null || _currentRes.utenti.Count == 0)
                return;

            List<string> list = new List<string>();
            Dictionary<string, string> usersId = new Dictionary<string, string>();

            string emailKey;

            for ( int j=0; j < _currentRes.utenti.Count; j++)
            {
                var user = _currentRes.utenti[j].user;

                // A blank username falls back to the email, so each entry has a visible label.
                if (string.IsNullOrWhiteSpace(user))
                    user = _currentRes.utenti[j].email;

                // The 1-based prefix keeps keys distinct when users share a name, e.g. "1 - anna"
                // and "2 - anna".
                string key = (j + 1).ToString() + " - " + user;
                
                list.Add(key);

                usersId[key] = _currentRes.utenti[j].id;
            }
               
            var choice = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("A chi vuoi assegnare questa prenotazione?", "Cancella", null, list.ToArray());

            emailKey = choice;

            // The cancel text and a null result are not keys, so choosing them assigns nothing.
            if (emailKey != null && usersId.ContainsKey(emailKey))
            {
                Assign(usersId[emailKey]);
            }
        }

        void Assign(string userId)
        {

            Prometheus.AppIsLoading = true;

            var helper = new HttpHelper();

            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars["action"] = "assign_res";

            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["id_user"] = userId;
            fields["res_id"] = _currentRes.id;

            helper.Post<Valsaria.Utils.HttpResponse>("api_azienda_prenotazioni_v3.php", pars,fields);

            helper.OnResult += (sender, e) => 
            {

                Prometheus.AppIsLoading = false;
                var args = (HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e;
                var result = args.response;

                // On success the button is hidden so this cell cannot assign the reservation
                // again.
                if (result.Success == 1)
                {
                    AssegnaButton.IsEnabled = false;
                    AssegnaButton.IsVisible = false;
                }
                else 
                {

                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), result.Error, "Ok", Valsaria.Utils.AlertKind.Error);
                }
            };

            helper.OnError += (sender, e) => 
            {

                Prometheus.AppIsLoading = false;

                Prometheus.DisplayUnknownError(e);
            };

        }
    }



}
