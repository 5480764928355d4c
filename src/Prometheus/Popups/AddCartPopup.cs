/*
 * Builds an add-to-cart dialog for one product and sends the chosen quantity to the server.
 * GetThemedPopup creates an order button and a cancel button, hands them with the texts and image
 * to the themed FirstTheme popup, and stores that popup in PopUpReturned. The click handlers read
 * PopUpReturned later, so they only work once GetThemedPopup has run. The order button reads the
 * typed quantity and calls AddCart, whose server reply drives tracking, a toast, dismissal and the
 * move to the cart.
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
    public class AddCartPopup : IThemedPopup
    {
        /// <summary>
        /// Not filled by GetThemedPopup, whose local list of the same name holds the Xamarin
        /// buttons instead.
        /// </summary>
        public IList<global::Prometheus.Core.Entities.Button> Buttons { get; set; }
        /// <summary>
        /// Set by GetThemedPopup to the themed popup; the handlers cast it back to read the
        /// quantity and to call its OnDismiss.
        /// </summary>
        public IPopup PopUpReturned { get; set; }
        public int Priority { get; set; }

        public String IdProdotto {get; set;}
        public String Titolo {get; set;}
        public String Testo {get; set;}
        public String DicituraQta {get; set;}
        public String BottoneOrdina {get; set;}
        public String Immagine {get; set;}
        /// <summary>
        /// Optional gift message, passed as is to the themed popup; null when the constructor gets
        /// none.
        /// </summary>
        public String MessageGift { get; set; } = null;

        public AddCartPopup(String id_prodotto, String titolo, String testo, String dicitura_qta, String bottone_ordina, String immagine, string messagegift=null)
        {
            IdProdotto = id_prodotto;
            Titolo = titolo;
            Testo = testo;
            DicituraQta = dicitura_qta;
            BottoneOrdina = bottone_ordina;
            Immagine = immagine;
            MessageGift = messagegift;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;

            // This local list hides the Buttons property and is what the themed popup receives,
            // with the order button first.
            List<Xamarin.Forms.Button> Buttons = new List<Xamarin.Forms.Button>();

            Xamarin.Forms.Button buttonCart = new Xamarin.Forms.Button();
            buttonCart.Text = BottoneOrdina;   
            buttonCart.BackgroundColor = Color.FromHex("#32a852");
            buttonCart.TextColor = Color.FromHex("#ffffff");
            buttonCart.Clicked += (sender, e) => 
            {
                // Read at click time, not when the popup is built, so it holds whatever the user
                // has entered by then. A quantity of 2 calls AddCart with "2"; 0 or less shows an
                // alert naming DicituraQta.
                int quanti = ((global::Prometheus.FirstTheme.Popups.AddCartPopup) PopUpReturned).Quantita;
                
                if (quanti > 0)
                {
                    // Mode is empty, so after a successful add AddCart opens the cart modal rather
                    // than pushing the cart page.
                    AddCart(IdProdotto, quanti.ToString(), "");
                }
                else
                {
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Specifica " + DicituraQta, "OK", AlertKind.Error);
                }
            };
            Buttons.Add(buttonCart);


            Xamarin.Forms.Button buttonAnnulla = new Xamarin.Forms.Button();
            buttonAnnulla.Text = "Annulla";  
            buttonAnnulla.BackgroundColor = Color.FromHex("#c4241b");
            buttonAnnulla.TextColor = Color.FromHex("#ffffff");
            buttonAnnulla.Clicked += (sender, e) => 
            {
                // Cancel only raises OnDismiss; if no handler is attached, clicking it does
                // nothing.
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss(this, new EventArgs());
                }
            };
            Buttons.Add(buttonAnnulla);

            PopUpReturned =  new global::Prometheus.FirstTheme.Popups.AddCartPopup(Buttons, Titolo, Testo, DicituraQta, Immagine, MessageGift);
            return PopUpReturned;
        }

        /// <summary>
        /// Sends a GET to api_add_item.php and returns at once; the result arrives through the
        /// helper's OnResult or OnError events. As async void, it cannot be awaited and callers
        /// never see its exceptions. Mode "carrello" pushes the full cart page on success; any
        /// other value opens the cart modal.
        /// </summary>
        public async void AddCart(String IdProdotto, String qta, string mode)
        {
            try
            {
                Dictionary<string, string> query_params = new Dictionary<string, string>();
                query_params["id_prodotto"] = IdProdotto;
                query_params["quantita"] = qta;
                // Sent as "1" on every call; no caller input changes it.
                query_params["maggiore_eta"] = "1";
                query_params["action"] = "save_data_direct";
                
                var model = new HttpHelper();
                model.Get<AddItemHttpResponse>("api_add_item.php", query_params, null, true);
                model.OnResult += async (sender, e) =>
                {
                    var responseArgs = ((HttpHelperEventArgs<AddItemHttpResponse>) e);
                    var response = responseArgs.response;

                    if (response.Success == 1)
                    {
                        // The tracking event is sent only when the reply names the product. The
                        // quantity goes as the same string that was sent to the server.
                        if (!String.IsNullOrWhiteSpace(response.product))
                        {
                            var fbEvent = FBAppEventName.AddedToCart;
                            var event_params = new Dictionary<string, object>();
                            event_params.Add("product", response.product);
                            event_params.Add("product_id", IdProdotto);
                            event_params.Add("quantity", qta);

                            Prometheus.FacebookTrackEvent(fbEvent, event_params);
                        }

                        Prometheus.DisplayToastMessage("Prodotto aggiunto nel Carrello", 3000);

                        // Reached after the toast. With no dismiss handler the popup stays open
                        // and a generic error is shown, yet the cart navigation below still runs.
                        if (PopUpReturned.OnDismiss != null)
                        {
                            PopUpReturned.OnDismiss(this, new EventArgs());
                        }
                        else
                        {
                            await Prometheus.DisplayUnknownError();
                        }

                        if (mode == "carrello")
                        {
                            var newpage = new global::Prometheus.Product.NewCartPage(false).GetThemedPage();
                            await ControllerPage.PushNewPage(newpage);
                        }
                        else
                        {
                            ControllerPage.OpenCartModal();
                        }
                    }
                    else
                    {
                        // A failed add shows the server's own error text and leaves the popup
                        // open.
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
                // These catches only cover exceptions thrown while the request is being set up;
                // failures of the request itself come through OnError instead.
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
}
