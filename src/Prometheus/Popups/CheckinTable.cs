/*
 * Shows a table check-in dialog and, on confirm, registers the user at a table through the server.
 * GetThemedPopup builds a check-in and a cancel button, passes them with the logo and NeedPwd to
 * the themed FirstTheme popup, and keeps it in PopUpReturned. The handlers later read the password
 * and name from PopUpReturned. TableCheckIn posts the data and, on success, marks the app as a
 * table customer in Configs before closing the popup.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prometheus.Admin.Tables;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.FirstTheme.Resources;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Errors;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Popups
{
    public class CheckinTable : IThemedPopup
    {
        public IList<global::Prometheus.Core.Entities.Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }
        public int Priority { get; set; }
        public string Immagine {get;set;}
        public string IdTable {get;set;}
        /// <summary>
        /// Only handed on to the themed popup; this class sends whatever password was typed, empty
        /// or not.
        /// </summary>
        public bool NeedPwd {get;set;}
        public string Mode {get;set;} = null;
        public int Sconto {get;set;} = 0;

        public CheckinTable(string id_table, string logo, bool need_pwd)
        {
            IdTable = id_table;
            Immagine = logo;
            NeedPwd = need_pwd;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;

            List<Xamarin.Forms.Button> Buttons = new List<Xamarin.Forms.Button>();

            Xamarin.Forms.Button buttonCart = new Xamarin.Forms.Button();
            buttonCart.Text = "Check-in";
            buttonCart.BackgroundColor = Color.FromHex("#32a852");
            buttonCart.TextColor = Color.FromHex("#ffffff");
            buttonCart.Clicked += async (sender, e) =>
            {
                // Both fields are read from the themed popup at click time.
                var password = ((global::Prometheus.FirstTheme.Popups.CheckinTable) PopUpReturned).Password;
                var nome = ((global::Prometheus.FirstTheme.Popups.CheckinTable) PopUpReturned).Nome;

                // A name is required only for guests; a logged-in user with an empty name still
                // goes on to TableCheckIn.
                if (!Configs.IsUserLogged && String.IsNullOrEmpty(nome))
                {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), "Specifica un nome", "Ok", AlertKind.Generic);
                } else {
                    TableCheckIn(password, nome);
                }
            };
            Buttons.Add(buttonCart);

            Xamarin.Forms.Button buttonAnnulla = new Xamarin.Forms.Button();
            buttonAnnulla.Text = "Annulla";
            buttonAnnulla.BackgroundColor = Color.FromHex("#c4241b");
            buttonAnnulla.TextColor = Color.FromHex("#ffffff");
            buttonAnnulla.Clicked += (sender, e) =>
            {
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss(this, new EventArgs());
                }
            };
            Buttons.Add(buttonAnnulla);

            PopUpReturned =  new global::Prometheus.FirstTheme.Popups.CheckinTable(Buttons, Immagine, NeedPwd);
            return PopUpReturned;
        }

        /// <summary>
        /// Raises the app's loading flag, posts the check-in and returns before the reply. As async
        /// void, callers cannot await it. The result and error handlers both clear the flag again.
        /// </summary>
        public async void TableCheckIn(string password, string nome) {
            Prometheus.AppIsLoading = true;

            var model = new HttpHelper();

            Dictionary<string, string> query_parameters = new Dictionary<string, string>();
            // The action goes in the query string, while the password, table id and name go in the
            // POST body.
            query_parameters["action"] = "table_checkin";
           
            Dictionary<string, string> post_params = new Dictionary<string, string>();
            post_params["password"] = password;
            post_params["id_table"] = IdTable;
            post_params["nome"] = nome;

            model.Post<UserTavoliHttpResponse>("api_user_tavolo.php", query_parameters, post_params);
            model.OnResult += async (sender, e) =>
            {
                Prometheus.AppIsLoading = false;

                var responseArgs = ((HttpHelperEventArgs<UserTavoliHttpResponse>) e);
                var response = responseArgs.response;
                if (response.Success == 1)
                {
                    // Both values are stored in Configs before the success alert appears, so the
                    // table state is set whatever the user does with the alert.
                    Configs.IsTableCustomer = true;
                    Configs.CustomerOfTable = response.tavolo;
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), "Adesso puoi ordinare al tavolo!", "Ok", AlertKind.Success);
                    // Because the alert is awaited, dismissal waits until the user closes it.
                    if (PopUpReturned.OnDismiss != null)
                    {
                        PopUpReturned.OnDismiss(this, new EventArgs());
                    }
                    else
                    {
                        Prometheus.DisplayUnknownError();
                    }
                }
                else
                {
                    // A refused check-in keeps the popup open with the server's error text, so the
                    // user can retry.
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok", AlertKind.Error);
                }
            };

            model.OnError += (sender, args) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(args);
            };
        }
    }
}
