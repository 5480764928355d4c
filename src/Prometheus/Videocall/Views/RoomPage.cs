/*
 * Builds the viewer's live screen on VideoCallPage as a User page. Every label and button is bound
 * by property name to RoomViewModel, so the view model decides texts, commands and visibility.
 * Loading and chat events are forwarded to the base page, and Init hands start-up to the view
 * model.
 */
using Prometheus.Videocall.ViewModels;
using Prometheus.Videocall.Views.Base;
using Xamarin.Forms;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// The viewer's live screen: the host's stream, the request and leave buttons, the queue and
    /// the approved chat.
    /// </summary>
    public class RoomPage : VideoCallPage
    {
        readonly RoomViewModel _viewModel;

        public RoomPage(RoomViewModel viewModel) : base(viewModel, VideoCallType.User, false)
        {
            _viewModel = viewModel;
            // Cleared whenever this page is built.
            Prometheus.CloseAgora = false;

            AddLabel(TopBar, nameof(RoomViewModel.QueueMessage), nameof(RoomViewModel.IsQueueInProgress));
            // Text is null here because the binding below supplies it from BtnPartecipa.
            var partecipa = AddButton(ActionBar, null, nameof(RoomViewModel.PartecipaCommand), nameof(RoomViewModel.IsEnabledPartecipa));
            partecipa.SetBinding(Button.TextProperty, nameof(RoomViewModel.BtnPartecipa));
            AddButton(ActionBar, "Abbandona", nameof(RoomViewModel.AbbandonaCommand), nameof(RoomViewModel.IsEnabledAbbandona));
            AddButton(ActionBar, "Lascia la coda", nameof(RoomViewModel.LeaveQueueCommand), nameof(RoomViewModel.IsQueueInProgress));
            AddButton(ActionBar, "Riaggancia", nameof(RoomViewModel.HangUpCommand), nameof(RoomViewModel.IsCallInProgress));
            // Passed as a function, so the link is read when it is needed rather than at
            // construction.
            AddCallToAction(() => _viewModel.CallToActionUrl);

            viewModel.IsLoading += (sender, loading) => IsLoading = loading;
            viewModel.OnChatMessage += (sender, message) => AddMessage(message.UserAccountName, message.Message, message.Image);
        }

        protected override void Init()
        {
            _viewModel.Init();
        }
    }
}
