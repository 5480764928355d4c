/*
 * Push-notification handlers that show an alert with the notification's title and message and open
 * the related content when the alert returns true. Webpages and dynamic products, pages and
 * sections are reached through HandleOpenUrl, with a path built from keys in UserInfo. The lottery
 * uses a fixed path. Instant win, reservation and invitation handlers push pages or open a modal
 * directly. Each handler is async void, so whoever dispatches the notification does not wait for
 * the user's answer. After the alert is dismissed, both CurrentApplicationStatus and
 * AppStatusWhenPush are set back to Active.
 */
using Prometheus.Admin.Chat;
using Prometheus.Admin.Customers;
using Prometheus.FirstTheme.Community;
using Prometheus.UI;
using Prometheus.UI.InstantWin;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Color = Xamarin.Forms.Color;

namespace Prometheus
{
    public partial class Prometheus
    {
        /// <summary>
        /// processa la notifica e apre webpage interna
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private async void OpenWebpage(Dictionary<string, string> UserInfo, string title, string message)
        {
            // Awaiting the alert suspends the handler until the user answers. Because the method
            // is async void, the code that dispatched the notification has already continued by
            // then.
            var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // Without a page_id key the path falls back to page 0, so a URL is still produced.
                // For example, page_id "42" gives "/webpage/42" and a missing key gives
                // "/webpage/0".
                string page_id = "0";
                if (UserInfo.ContainsKey("page_id"))
                {
                    page_id = UserInfo["page_id"];
                }
                var url = $"/webpage/{page_id}";
                HandleOpenUrl(url);
            }
            // These two writes run whether or not the alert returned true, so the app state
            // returns to Active once the notification has been handled.
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre contenuto prodotto
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private async void OpenDynamicProduct(Dictionary<string, string> UserInfo, string title, string message)
        {
            var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // The path combines product_id and codice_invio. For example, "15" and "A7" give
                // "/dynamicpage/prodotto/15/A7". With both keys missing the result is
                // "/dynamicpage/prodotto/0/".
                string product_id = "0";
                if (UserInfo.ContainsKey("product_id"))
                {
                    product_id = UserInfo["product_id"];
                }
                // codice_invio defaults to an empty string rather than "0", so the path ends with
                // a trailing slash when the key is absent.
                string item_id = "";
                if (UserInfo.ContainsKey("codice_invio"))
                {
                    item_id = UserInfo["codice_invio"];
                }
                var url = $"/dynamicpage/prodotto/{product_id}/{item_id}";
                HandleOpenUrl(url);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre contenuto pagina
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private async void OpenDynamicPage(Dictionary<string, string> UserInfo, string title, string message)
        {
            var alert = await DisplayAlert(title, message,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // Same scheme as the product handler, but keyed by element_id and routed to the
                // pagina segment.
                string element_id = "0";
                if (UserInfo.ContainsKey("element_id"))
                {
                    element_id = UserInfo["element_id"];
                }
                string item_id = "";
                if (UserInfo.ContainsKey("codice_invio"))
                {
                    item_id = UserInfo["codice_invio"];
                }
                var url = $"/dynamicpage/pagina/{element_id}/{item_id}";
                HandleOpenUrl(url);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre contenuto sezione
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private async void OpenDynamicSection(Dictionary<string, string> UserInfo, string title, string message)
        {
            var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // Same element_id and codice_invio defaults as the page handler; only the sezione
                // segment of the path differs.
                string element_id = "0";
                if (UserInfo.ContainsKey("element_id"))
                {
                    element_id = UserInfo["element_id"];
                }
                string item_id = "";
                if (UserInfo.ContainsKey("codice_invio"))
                {
                    item_id = UserInfo["codice_invio"];
                }
                var url = $"/dynamicpage/sezione/{element_id}/{item_id}";
                HandleOpenUrl(url);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre lottery house
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private async void OpenLottery(string title, string message)
        {
            var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // The lottery route takes no identifier from the notification, which is why this
                // handler receives no UserInfo.
                var url = $"/lottery/";
                HandleOpenUrl(url);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre instant win
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private async void InstantWinActions(Dictionary<string, string> UserInfo, string title, string message)
        {
            // When id_instant_win is missing, the handler returns without an alert and leaves both
            // status fields unchanged, unlike the other handlers here.
            if(UserInfo.ContainsKey("id_instant_win"))
            {
                string _id_instant_win = UserInfo["id_instant_win"];
                var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

                if (alert)
                {
                    // Navigates by pushing an InstantWinPage built from the id, not through
                    // HandleOpenUrl.
                    await Navigation.ControllerPage.PushNewPage(new InstantWinPage(_id_instant_win));
                }
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
            }
        }

        /// <summary>
        /// processa la notifica e apre l'ordine della prenotazione
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="ResId"></param>
        private async void OpenReservation(string title, string message, string ResId)
        {
            var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // The order modal opens only when a current activity is configured. Otherwise the
                // homepage block page is pushed and ResId is not used.
                var activity = Core.Configs.CurrentActivity;
                if (activity != null)
                {
                    // The first two arguments are null; the reservation id goes in the third
                    // position.
                    Navigation.ControllerPage.OpenOrderModal(null, null, ResId);
                }
                else
                {
                    Page p = new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                    await Navigation.ControllerPage.PushNewPage(p, null);
                }
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre i dettagli di un invito
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="InvId"></param>
        private async void OpenInvito(string title, string message, string InvId)
        {
            var alert = await DisplayAlert(title, message,
               Valsaria.Resources.Strings.Get("Open"),
               Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                Page p;
                // With no current activity the invitation detail is not built, and the homepage
                // block page is used in its place. Either page goes through the single PushNewPage
                // call below.
                if (Core.Configs.CurrentActivity != null)
                {
                    p = new Product.InvitoDetailPage(null, InvId).GetThemedPage();
                }
                else
                {
                    p = new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                }
                await Navigation.ControllerPage.PushNewPage(p, null);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }
    }
}
