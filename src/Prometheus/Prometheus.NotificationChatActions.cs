/*
 * Push-notification handlers for the cash-register queue, cancelled calls, community, staff and
 * admin chats, and admin detail pages. Most follow one flow. First, if the matching chat list is
 * on screen it is refreshed in place. Then title_it and message_it are read from UserInfo and an
 * Open/Close alert is shown. When the alert returns true, any open chat page is popped, the admin
 * panel is opened where needed, and the target page is pushed. If OpenAdminPanel returns false,
 * the handler resets the status and stops. CallinCancel skips repeated notifications for the same
 * cancelled call by comparing against last_call_id_cancel, and shows its call page as a modal.
 */
using Prometheus.Admin.Chat;
using Prometheus.Admin.Customers;
using Prometheus.CodaCasse;
using Prometheus.FirstTheme.Community;
using Prometheus.UI;
using Prometheus.UI.InstantWin;
using Prometheus.Videocall.Views;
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
        /// processa la notifica e apre il popup dei giocatori del casse per incasso
        /// </summary>
        /// <param name="title_goodbye"></param>
        /// <param name="message_goodbye"></param>
        /// <returns></returns>
        private async void OnCloseCodaCasseRegister(string title_goodbye, string message_goodbye)
        {
            // Only the first button has a label and the second is empty, so the alert works as an
            // acknowledgement of the goodbye message.
            var alert = await DisplayAlert(title_goodbye, message_goodbye,
                Valsaria.Resources.Strings.Get("Close"), "", AlertKind.Undefined);

            // The register teardown happens only when the alert returns true and the screen shows
            // a CodaCassaPage; any other page is left in place.
            if (alert)
                if (PageOnScreen != null && PageOnScreen is CodaCassaPage cPage)
                {
                    // The background is refreshed before the root changes. The homepage block page
                    // then becomes the new root through SetRootPage, rather than being pushed onto
                    // the current stack.
                    cPage.RefreshBackground("true");
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;

                    var currentpage = new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                    Navigation.ControllerPage.SetRootPage(currentpage);
                }
            // Repeated here so the status is also reset when the alert returns false or a
            // different page is on screen.
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// processa la notifica e apre popup a richiamare la chiamata
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="title2"></param>
        /// <param name="message2"></param>
        /// <param name="id_utente"></param>
        /// <param name="device"></param>
        /// <param name="call_id_cancel"></param>
        /// <returns></returns>
        private async void CallinCancel(Dictionary<string, string> UserInfo, Prometheus app, string title2, string message2, string id_utente, string device, string call_id_cancel)
        {
            try
            {
                // A text popup still open from the call is closed first, so it is not left behind
                // the missed-call alert.
                if(app.callTxtPopup != null && app.callTxtPopup.Opened)
                {
                    CloseTxtAlert(app.callTxtPopup);
                }

                // last_call_id_cancel remembers the previous cancelled call, so a repeated
                // notification for the same id shows nothing. For example, id "c1" arriving twice
                // sets isPresentedLostCall to true on the second pass and skips the alert. A new
                // id "c2" replaces the stored one and is shown.
                if (last_call_id_cancel == call_id_cancel)
                {
                    isPresentedLostCall = true;
                }
                else
                {
                    last_call_id_cancel = call_id_cancel;
                    isPresentedLostCall = false;
                }

                if (!isPresentedLostCall)
                {
                    // These button labels are fixed Italian strings, not looked up through
                    // Strings.Get like the other handlers' labels.
                    bool alert = await DisplayAlert(title2, message2,
                        "Richiama", "Chiudi", AlertKind.Undefined);

                    if (alert)
                    {
                        // The call page receives true together with the id_utente and device
                        // passed in from the notification.
                        CallPage pageCall = new CallPage(true, id_utente, device);

                        pageCall.isModal = true;
                        // The call page is wrapped in a navigation page coloured from the first
                        // configured main and text colours, which gives it a toolbar for the close
                        // item below.
                        Valsaria.UI.Pages.NavigationPage navPage = new Valsaria.UI.Pages.NavigationPage(pageCall)
                        {
                            BarBackgroundColor = Core.Configs.MainColors[0],
                            BarTextColor = Core.Configs.TextColors[0]
                        };

                        // The toolbar's close item calls HangupgTask on the call page.
                        navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                        {
                            pageCall.HangupgTask();
                        }));
                        await Navigation.ControllerPage.OpenModalPage(navPage);
                        // The navigation page is registered as the custom controller page only
                        // after the modal has been opened.
                        Navigation.ControllerPage.SetCustomControllerPage(navPage);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// processa la nofifica della chat community - utenti e apre la schermata della chat
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="idChatCommunity"></param>
        /// <param name="nomeVisualizzatoCommunity"></param>
        private async void CommunityUtentePushMessageActions(Dictionary<string, string> UserInfo, Prometheus app,
            string idChatCommunity, string nomeVisualizzatoCommunity)
        {
            // If the private chat list is already visible it is refreshed in place, and the alert
            // below is still shown.
            if (app.PageOnScreen is CommunityPrivateChatList)
            {
                ((CommunityPrivateChatList)app.PageOnScreen).Refresh();
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
            }

            // title_it and message_it are read with the indexer and no ContainsKey check, so both
            // keys must be in the payload; a missing key throws KeyNotFoundException.
            string title2 = UserInfo["title_it"];
            string message2 = UserInfo["message_it"];

            var alert = await DisplayAlert(title2, message2,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                //se l'utente aveva aperto la chat  - lo faccio ritornare indietro
                if (app.PageOnScreen is IChatPage)
                {
                    // An open chat page is popped before the new chat is pushed, so chat pages do
                    // not pile up on each other.
                    Navigation.ControllerPage.PopBack(true);
                }

                //provvedo ad aprirla
                Admin.Chat.BraviroChatWD.BraviroChatPageWD p = new Admin.Chat.BraviroChatWD.BraviroChatPageWD("api_chat_community_clienti.php", idChatCommunity, nomeVisualizzatoCommunity);
                // This constructor overload receives the community endpoint name plus the chat id
                // and display name from the notification.
                await Navigation.ControllerPage.PushNewPage(p);
                // chat_community_clienti
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }
        //v2 - la nuova chat wd
        /// <summary>
        /// apre la chat wd utente da azienda nonstro staff
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="idAttivita"></param>
        /// <param name="senderName"></param>
        /// <param name="idIscritto"></param>
        /// <param name="sessioneIscritto"></param>
        /// <param name="assegnabile"></param>
        private async void UtenteNostroStaffPushMessageActions(
            Dictionary<string, string> UserInfo, Prometheus app,
            string idAttivita, string senderName, string idIscritto, string sessioneIscritto, List<Utente> assegnabile)
        {
            // Same refresh-then-alert pattern as the community handler, using UpdateMessageList on
            // the staff chat list.
            if (app.PageOnScreen is BraviroChatList)
            {
                ((BraviroChatList)app.PageOnScreen).UpdateMessageList();
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
            }

            string title2 = UserInfo["title_it"];
            string message2 = UserInfo["message_it"];

            var alert = await DisplayAlert(title2, message2,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                //se l'utente aveva aperto la chat  - lo faccio ritornare indietro
                if (app.PageOnScreen is IChatPage)
                {
                    Navigation.ControllerPage.PopBack(true);
                }

                // The admin panel must open first. When OpenAdminPanel returns false, the status
                // is reset and no chat page is pushed.
                bool result = await OpenAdminPanel();

                if (!result)
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;

                    return;
                }

                //nuova chat
                Xamarin.Forms.Page p = new Admin.Chat.BraviroChatWD.BraviroChatPageWD(idAttivita, senderName, idIscritto, sessioneIscritto, assegnabile);
                // This overload takes the activity, sender name, subscriber id and session, and
                // the assignable users, with no endpoint name.
                await Navigation.ControllerPage.PushNewPage(p);
            }

            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }
        /// <summary>
        /// apre la chat admin staff-staff wd v2
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="idChat"></param>
        /// <param name="idAttivitaChat"></param>
        /// <param name="nomeVisualizzato"></param>
        /// <param name="users"></param>
        private async void AdminPushMessageActions(Dictionary<string, string> UserInfo, Prometheus app,
            string idChat, string idAttivitaChat, string nomeVisualizzato, List<Utente> users)
        {
            // Refreshes the admin chat list in place when it is on screen, then continues to the
            // alert as the other chat handlers do.
            if (app.PageOnScreen is BraviroAdminChatList)
            {
                ((BraviroAdminChatList)app.PageOnScreen).UpdateMessageList();
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
            }

            string title2 = UserInfo["title_it"];
            string message2 = UserInfo["message_it"];

            var alert = await DisplayAlert(title2, message2,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                //se l'utente aveva aperto la chat  - lo faccio ritornare indietro
                if (app.PageOnScreen is IChatPage)
                {
                    Navigation.ControllerPage.PopBack(true);
                }
                bool result = await OpenAdminPanel();

                if (!result)
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;

                    return;
                }

                // The admin chat passes the api_azienda_chat_admin.php endpoint, then "0" and an
                // empty string in the fifth and sixth positions, followed by the users list.
                Xamarin.Forms.Page p = new Admin.Chat.BraviroChatWD.BraviroChatPageWD("api_azienda_chat_admin.php", idChat, idAttivitaChat, nomeVisualizzato, "0", "", users);
                await Navigation.ControllerPage.PushNewPage(p);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }
       
        /// <summary>
        /// apertura di un cliente scheda in admin
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="id_iscritto"></param>
        /// <param name="admin_activity_id"></param>
        private async void CustomerOpen(Dictionary<string, string> UserInfo, Prometheus app, string id_iscritto, string admin_activity_id)
        {
            string title2 = UserInfo["title_it"];
            string message2 = UserInfo["message_it"];

            var alert = await DisplayAlert(title2, message2,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"),
                AlertKind.Undefined);

            if (alert)
            {
                bool result = await OpenAdminPanel();

                if (!result)
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;

                    return;
                }

                // The customer is loaded by id within the given admin activity. The detail page is
                // pushed from the callback only when the response holds at least one customer, and
                // then only the first one is shown. A null or empty list leaves navigation
                // unchanged.
                Admin.AdminPage.LoadCustomerById(id_iscritto, admin_activity_id, delegate (ClientiHttpResponse obj)
                {
                    if (obj.clienti == null || obj.clienti.Count == 0)
                        return;
                    CustomerDetailPage p = new CustomerDetailPage(obj.clienti[0]);
                    Navigation.ControllerPage.PushNewPage(p);
                });
            }
            // LoadCustomerById is not awaited, so these writes do not depend on the callback
            // having pushed the page.
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }
        /// <summary>
        /// apertura di una pagina in admin
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="detailPage"></param>
        private async void OpenDetailPage(Dictionary<string, string> UserInfo, Prometheus app, Page detailPage)
        {
            // Unlike CustomerOpen, the page to show is built by the caller and passed in. This
            // handler only puts it behind the alert and the admin panel.
            string title2 = UserInfo["title_it"];
            string message2 = UserInfo["message_it"];

            var alert = await DisplayAlert(title2, message2,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                // An open chat page is popped before the admin panel opens, matching the chat
                // handlers.
                if (app.PageOnScreen is IChatPage)
                {
                    Navigation.ControllerPage.PopBack(true);
                }
                bool result = await OpenAdminPanel();

                if (!result)
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;

                    return;
                }

                await Navigation.ControllerPage.PushNewPage(detailPage);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// apertura wd presenze in hrview
        /// </summary>
        /// <param name="UserInfo"></param>
        /// <param name="app"></param>
        /// <param name="detailPagePresenza"></param>
        private async void OpenDetailPagePresenza(Dictionary<string, string> UserInfo, Prometheus app, Page detailPagePresenza)
        {

            // Same flow as OpenDetailPage, including popping an open chat page and requiring the
            // admin panel, but for the attendance page passed in.
            string title2 = UserInfo["title_it"];
            string message2 = UserInfo["message_it"];

            var alert = await DisplayAlert(title2, message2,
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);

            if (alert)
            {
                if (app.PageOnScreen is IChatPage)
                {
                    Navigation.ControllerPage.PopBack(true);
                }
                bool result = await OpenAdminPanel();

                if (!result)
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;

                    return;
                }

                await Navigation.ControllerPage.PushNewPage(detailPagePresenza);
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }
    }
}
