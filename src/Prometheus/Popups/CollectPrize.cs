/*
 * Lets the user redeem a loyalty prize in a chosen quantity, up to a maximum. GetThemedPopup
 * builds a redeem and a cancel button and passes them, with title, text and the maximum, to the
 * themed FirstTheme popup. It keeps that popup in PopUpReturned, from which the redeem handler
 * later reads the typed quantity. After checking the quantity, the handler calls RedeemPrize,
 * which posts the request and, on success, flags the parent page as changed before closing the
 * popup.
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
    public class CollectPrize : IThemedPopup
    {
        public IList<global::Prometheus.Core.Entities.Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }
        public int Priority { get; set; }

        public String IdPremio {get; set;}
        public String Premio {get; set;}
        /// <summary>
        /// Maximum quantity the user may redeem; the redeem handler checks the typed value against
        /// it.
        /// </summary>
        public int Quanti {get; set;}
        public String Titolo {get; set;}
        public String Testo {get; set;}

        /// <summary>
        /// Must be a PremioPage, because a successful redemption casts it to set its Changed flag.
        /// </summary>
        public Page parentPage {get; set;}

        public CollectPrize(Page page, String id_premio, String premio, int quanti, String titolo, String testo)
        {
            parentPage = page;
            IdPremio = id_premio;
            Premio = premio;
            Titolo = titolo;
            Testo = testo;
            Quanti = quanti;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;

            List<Xamarin.Forms.Button> Buttons = new List<Xamarin.Forms.Button>();

            Xamarin.Forms.Button buttonCollect = new Xamarin.Forms.Button();
            buttonCollect.Text = "Ritira il Premio";   
            buttonCollect.BackgroundColor = Color.FromHex("#32a852");
            buttonCollect.TextColor = Color.FromHex("#ffffff");
            buttonCollect.Clicked += (sender, e) => 
            {
                // The themed popup supplies the quantity as text, so it is parsed here.
                String quanti = ((global::Prometheus.FirstTheme.Popups.CollectPrize) PopUpReturned).Quantita;
                int qta;
                // With Quanti 5, "3" calls RedeemPrize and "7" shows the maximum alert, while "0"
                // or "abc" ask for a quantity. The typed string, not the parsed number, is what
                // gets sent.
                if (Int32.TryParse(quanti, out qta))
                {
                    if (qta > 0)
                    {
                        if (qta <= Quanti) {
                            RedeemPrize(IdPremio, Premio, quanti);
                        } else {
                            Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "La Quantità massima che puoi ritirare è " + Quanti, "OK", AlertKind.Error);
                        }
                    } else {
                        Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Specifica la Quantità", "OK", AlertKind.Error);
                    }
                }
                else
                {
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Specifica la Quantità", "OK", AlertKind.Error);
                }
            };
            Buttons.Add(buttonCollect);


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

            // Quanti is also handed to the themed popup, alongside the title and text.
            PopUpReturned =  new global::Prometheus.FirstTheme.Popups.CollectPrize(Buttons, Titolo, Testo, Quanti);
            return PopUpReturned;
        }

        /// <summary>
        /// Redeems a prize; it does not touch the cart. The parameters hide the properties of the
        /// same names.
        /// </summary>
        public async void RedeemPrize(String IdPremio, String Premio, String qta)
        {
            // The flag is cleared again in both the result and the error handler.
            Prometheus.AppIsLoading = true;
            var model = new HttpHelper();

            // All four values go in the argument that other calls use for query parameters; the
            // POST body argument is null.
            model.Post<HttpResponse>("api_join_tessera_fidelity.php", new Dictionary<string, string>{ 
                { "action", "collect_prize" },
                { "id_premio", IdPremio },
                { "premio", Premio },
                { "qta", qta }
            }, null, null);

            model.OnResult += async (sender, e) =>
            {
                var responseArgs = (HttpHelperEventArgs<HttpResponse>) e;
                var response = responseArgs.response;
                Prometheus.AppIsLoading = false;

                if (response.Success == 1)
                {
                    await Prometheus.DisplayAlert(global::Prometheus.FirstTheme.Resources.Strings.Get("ottimo"), global::Prometheus.FirstTheme.Resources.Strings.Get("premio_success_1"), global::Prometheus.FirstTheme.Resources.Strings.Get("close"), AlertKind.Success);
                    ((global::Prometheus.FirstTheme.Product.PremioPage) parentPage).Changed = true;

                    // Without a dismiss handler the popup simply stays open, and no error is shown
                    // here.
                    if (PopUpReturned.OnDismiss != null)
                    {
                        PopUpReturned.OnDismiss(this, new EventArgs());
                    }
                }
                else
                {
                    // A refused redemption shows the server's error text and keeps the popup open.
                    await Prometheus.DisplayError(response.Error);
                }
            };

            model.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }


}
