/*
 * Builds the one-to-one call screen on VideoCallPage as a CallUser page, binding its label and
 * buttons to UserCallModel by name. Chat events from the view model become messages on the base
 * page. Sent and approved messages always appear, and received ones appear only for admins.
 */
using Prometheus.Videocall.ViewModels;
using Prometheus.Videocall.Views.Base;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// One-to-one call screen. Staff also get the settings and the queue counter; while the next
    /// client is being dialled the attempt can be cancelled.
    /// </summary>
    public class UserCall : VideoCallPage
    {
        readonly UserCallModel _viewModel;

        public UserCall(UserCallModel viewModel) : base(viewModel, VideoCallType.CallUser, false)
        {
            _viewModel = viewModel;

            AddLabel(TopBar, nameof(UserCallModel.PartecipaLabel), nameof(UserCallModel.IsAdmin));
            AddButton(ActionBar, "Impostazioni", nameof(UserCallModel.SettingsCommand), nameof(UserCallModel.IsAdmin));
            AddButton(ActionBar, "Annulla chiamata", nameof(UserCallModel.CancelCallCommand), nameof(UserCallModel.InConnection));
            // The link is read through the lambda when it is needed.
            AddCallToAction(() => _viewModel.CallToActionUrl);

            viewModel.IsLoading += (sender, loading) => IsLoading = loading;
            viewModel.OnChatClean += (sender, e) => ClearMessages();
            viewModel.OnChatMessageSend += (sender, response) => AddMessage(response.user_display_name, response.message, response.immagine);
            viewModel.OnChatMessageApproved += (sender, message) => AddMessage(message.UserAccountName, message.Message, message.Image);
            viewModel.OnChatMessageReceived += (sender, message) =>
            {
                // Non-admins never see unapproved messages. An admin sees each one with a callback
                // that passes its text, sender and image back to ApprovaMessaggio.
                if (_viewModel.IsAdmin)
                    AddMessage(message.UserAccountName, message.Message, message.Image, () => _viewModel.ApprovaMessaggio(message.Message, message.UserAccountName, message.Image));
            };
        }

        protected override void Init()
        {
            _viewModel.Init();
        }
    }
}
