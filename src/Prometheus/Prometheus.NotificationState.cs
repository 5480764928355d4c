using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Prometheus
{
    public partial class Prometheus
    {
        /// <summary>
        /// The push being handled and the page that was on screen when it arrived. The fields
        /// below keep its values for the handlers that run later on the main thread.
        /// </summary>
        Dictionary<string, string> UserInfo;
        Page PageOnScreen;
        string idChatCommunity, nomeVisualizzatoCommunity;
        string idAttivita, senderName, idIscritto, sessioneIscritto;
        string idChat, idAttivitaChat, nomeVisualizzato;
        string id_iscritto, admin_activity_id, ResId, InvId, id_user_community;
        string title2, message2, id_utente, device, call_id_cancel;
        string id_quatarel, id_progetto, id_progetto_cartella;
        List<Admin.Chat.Utente> assegnabile, users;
        Admin.Reservation.ReservationDetailPage detailPage;
        Admin.AdminUsers.PresenzaPage detailPagePresenza;

        /// <summary>
        /// "Open" on a queue push: the queue page on screen is refreshed, otherwise a new one is
        /// pushed.
        /// </summary>
        async Task HandleOkPressed()
        {
            if (PageOnScreen is CodaCasse.CodaCassaPage codaPage)
                codaPage.RefreshBackground("true");
            else
                await Navigation.ControllerPage.PushNewPage(new CodaCasse.CodaCassaPage(false));
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// "Close" on a queue push: only a queue page already on screen is refreshed.
        /// </summary>
        Task HandleCancelPressed()
        {
            if (PageOnScreen is CodaCasse.CodaCassaPage codaPage)
                codaPage.RefreshBackground("true");
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Offers the chat of a "new_message" push; "Open" pushes it as after a cold start.
        /// </summary>
        async Task ShowNotificationMessage()
        {
            var alert = await DisplayAlert(UserInfo["title_it"], UserInfo["message_it"],
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);
            if (alert)
            {
                var chatPage = new Messages.ChatPage("0", UserInfo["nome_sede"], "", UserInfo.ContainsKey("id") ? UserInfo["id"] : null);
                await Navigation.ControllerPage.PushNewPage(chatPage.GetThemedPage());
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        Task ShowNotificationMessageCommunity()
        {
            CommunityUtentePushMessageActions(UserInfo, this, idChatCommunity, nomeVisualizzatoCommunity);
            return Task.CompletedTask;
        }

        Task ShowNotificationMessageAdmin()
        {
            UtenteNostroStaffPushMessageActions(UserInfo, this, idAttivita, senderName, idIscritto, sessioneIscritto, assegnabile);
            return Task.CompletedTask;
        }

        Task ShowNotificationMessageAzienda()
        {
            AdminPushMessageActions(UserInfo, this, idChat, idAttivitaChat, nomeVisualizzato, users);
            return Task.CompletedTask;
        }

        Task ShowNotificationUserProfileAzienda()
        {
            CustomerOpen(UserInfo, this, id_iscritto, admin_activity_id);
            return Task.CompletedTask;
        }

        void immediateEndCall()
        {
            CallinCancel(UserInfo, this, title2, message2, id_utente, device, call_id_cancel);
        }

        /// <summary>
        /// Offers the cohost chat of a "new_quatarel_messages" push.
        /// </summary>
        async Task ShowNotificationMessagequatarel()
        {
            var alert = await DisplayAlert(UserInfo["title_it"], UserInfo["message_it"],
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);
            if (alert && !string.IsNullOrWhiteSpace(id_quatarel))
                await Navigation.ControllerPage.PushNewPage(new FirstTheme.Product.Chat.QuatarelChatPage(id_quatarel, true));
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        /// <summary>
        /// Offers the project chat of a "new_project_messages" push; without a project id "Open"
        /// shows the list of project chats.
        /// </summary>
        async Task ShowNotificationMessagesproject()
        {
            var alert = await DisplayAlert(UserInfo["title_it"], UserInfo["message_it"],
                Valsaria.Resources.Strings.Get("Open"),
                Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);
            if (alert)
            {
                if (!string.IsNullOrWhiteSpace(id_progetto))
                    await Navigation.ControllerPage.PushNewPage(new Documents.Chat.ProjectChatPage(id_progetto));
                else
                    Navigation.ControllerPage.PushNewRootPage(new Documents.ProjectsChatList());
            }
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
        }

        static void SetLoading(bool isLoading)
        {
            _currentInstance?.SetProgressStatus(isLoading);
        }

        /// <summary>
        /// Result of verify_code: a valid code goes on to activation.
        /// </summary>
        static async void CorrectInvite(string code, object sender, System.EventArgs e)
        {
            AppIsLoading = false;
            var response = ((HttpHelperEventArgs<Core.HttpResponses.InviteUserHttpResponse>)e).response;
            if (response.Success == 1)
                Invite(code);
            else
                await DisplayError(response.Error);
        }

        static void OnAdminDemoReset(TaskCompletionSource<bool> tcs, bool success)
        {
            if (!success)
            {
                tcs.TrySetResult(false);
                return;
            }
            Navigation.ControllerPage.PushNewRootPage(new Admin.AdminPage());
            Navigation.MenuPage.ShowAdminActivities = true;
            Task.Run(() => CompleteAdminPanelOpening(tcs));
        }

        static async Task CompleteAdminPanelOpening(TaskCompletionSource<bool> tcs)
        {
            await Task.Delay(500);
            tcs.TrySetResult(true);
        }
    }
}
