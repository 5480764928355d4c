/*
 * Builds the host side of a live broadcast on VideoCallPage with the local camera full screen. It
 * adds audience and queue labels, the on-air viewer's name, and settings and end-call buttons. The
 * queue label opens the queue through a tap bound to ViewQueueCommand. Every received chat message
 * gets an approve action, while messages from OnChatMessage are shown as they are.
 */
using Prometheus.Videocall.ViewModels;
using Prometheus.Videocall.Views.Base;
using Xamarin.Forms;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// The host's live screen: the own camera, the viewer on air, the audience and queue counters
    /// and the chat, where viewer messages wait for approval.
    /// </summary>
    public class LiveVideo : VideoCallPage
    {
        readonly LiveVideoModel _viewModel;

        public LiveVideo(LiveVideoModel viewModel) : base(viewModel, VideoCallType.Admin, true)
        {
            _viewModel = viewModel;

            AddLabel(TopBar, nameof(LiveVideoModel.UtentiLabel));
            var queue = AddLabel(TopBar, nameof(LiveVideoModel.PartecipaLabel), nameof(LiveVideoModel.ViewLabelQueue));
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LiveVideoModel.ViewQueueCommand));
            queue.GestureRecognizers.Add(tap);
            AddLabel(TopBar, nameof(LiveVideoModel.LabelRemoteVideo), nameof(LiveVideoModel.IsVisibleRemoteVideo));

            AddButton(ActionBar, "Impostazioni", nameof(LiveVideoModel.SettingsCommand));
            // End call shows only while a viewer is on air, because it shares the
            // IsVisibleRemoteVideo flag with the remote video.
            AddButton(ActionBar, "Chiudi chiamata", nameof(LiveVideoModel.EndCallCommand), nameof(LiveVideoModel.IsVisibleRemoteVideo));

            viewModel.OnChatMessage += (sender, response) => AddMessage(response.user_display_name, response.message, response.immagine);
            viewModel.OnChatMessageReceived += (sender, message) =>
                AddMessage(message.UserAccountName, message.Message, message.Image, () => _viewModel.ApprovaMessaggio(message.Message, message.UserAccountName, message.Image));
        }

        protected override void Init()
        {
            _viewModel.Init();
        }
    }
}
