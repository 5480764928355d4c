/*
 * Asks for a customer code, checks it with the server and opens the credit page for that customer.
 * GetThemedPopup builds confirm and cancel buttons, gives them to the themed FirstTheme popup and
 * stores it in PopUpReturned; the confirm handler later reads the typed code from it. CheckCliente
 * sends the code and, when the server finds the customer, closes the popup and pushes a page built
 * from the returned customer record. ClienteHttpResponse is the reply shape carrying that record.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prometheus.Admin.Customers;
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
    public class CodeClientePopUp : IThemedPopup
    {

        public IList<global::Prometheus.Core.Entities.Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }
        public int Priority { get; set; }

        /// <summary>
        /// Needs no data, because the code is typed by the user in the popup.
        /// </summary>
        public CodeClientePopUp()
        {
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;

            List<Xamarin.Forms.Button> Buttons = new List<Xamarin.Forms.Button>();

            Xamarin.Forms.Button buttonCart = new Xamarin.Forms.Button();
            buttonCart.Text = "Conferma";
            buttonCart.BackgroundColor = Color.FromHex("#32a852");
            buttonCart.TextColor = Color.FromHex("#ffffff");
            buttonCart.Clicked += (sender, e) =>
            {
                // Read at click time from the themed popup.
                var codice = ((global::Prometheus.FirstTheme.Popups.CodeClientePopUp) PopUpReturned).CodiceCliente;
                
                // Only the empty string is stopped here; any other value, whitespace included, is
                // sent to the server as typed.
                if (codice != "") {
                    CheckCliente(codice); //Passa il CodiceCliente
                }
                else
                {
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Specifica il codice cliente", "OK", AlertKind.Error);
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

            PopUpReturned =  new global::Prometheus.FirstTheme.Popups.CodeClientePopUp(Buttons);     
            return PopUpReturned;
        }

        /// <summary>
        /// Sends a GET to api_azienda_clienti_modifica.php with action "check" and returns before
        /// the reply. The reply is handled in the helper's OnResult or OnError events. As async
        /// void, callers cannot await it.
        /// </summary>
        public async void CheckCliente(string codice)
        {
            try
            {
                Dictionary<string, string> query_params = new Dictionary<string, string>();
                query_params["codice"] = codice;
                query_params["action"] = "check";
                
                var model = new HttpHelper();
                model.Get<ClienteHttpResponse>("api_azienda_clienti_modifica.php", query_params, null, true);
                model.OnResult += async (sender, e) =>
                {
                    var responseArgs = ((HttpHelperEventArgs<ClienteHttpResponse>) e);
                    var response = responseArgs.response;

                    if (response.Success == 1)
                    {
                                                
                        // The popup is dismissed before the customer page is pushed. If no dismiss
                        // handler is set, an error is shown but the page is still pushed.
                        if (PopUpReturned.OnDismiss != null)
                        {
                            PopUpReturned.OnDismiss(this, new EventArgs());
                        }
                        else
                        {
                            await Prometheus.DisplayUnknownError();
                        }

                        // The page receives the customer record deserialized from the reply's
                        // cliente field.
                        var page = new global::Prometheus.Admin.Customers.CustomerModCheckCreditPage(response.cliente);
                        await ControllerPage.PushNewPage(page);
                    }
                    else
                    {
                        // An unknown code shows the server's error text and leaves the popup open
                        // for another try.
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    }
                };

                model.OnError += async (sender, e) =>
                {
                    await Prometheus.DisplayUnknownError(e);
                };
            }
            catch (HttpResponseException ex)
            {
                // Only exceptions thrown while the request is being set up land here; failures of
                // the request itself go to OnError.
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(ex.Message, ex);
            }
            catch ( Exception ex)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(ex);
            }
        }

    }

    /// <summary>
    /// Reply shape for the check request: the base HttpResponse fields plus the customer record
    /// under cliente.
    /// </summary>
    public class ClienteHttpResponse : HttpResponse
    {
        public Clienti cliente {get;set;} 
    }
}
