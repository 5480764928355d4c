/*
 * Provides the skeleton of a call screen: a full-size video with a small video overlaid, a top
 * bar, and a bottom stack holding the chat, an action bar and the device controls. Everything is
 * bound by property name to whatever view model object is passed in. Subclasses fill TopBar and
 * ActionBar through AddLabel, AddButton and AddCallToAction, and feed the chat through AddMessage
 * and ClearMessages. Each time the page appears it records the call type and the in-progress flag
 * in AgoraConsts. On the first appearance only, it also starts the engine session with the current
 * live's channel, app id and token, and then calls the subclass's Init.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.Videocall.Views.Base
{
    /// <summary>
    /// One chat row; Approve is set only on a viewer message the host can still publish.
    /// </summary>
    public class ChatLine
    {
        public string Name { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Kept on the line and carried over after approval, though the row template does not
        /// display it.
        /// </summary>
        public string Image { get; set; }
        public ICommand Approve { get; set; }
        /// <summary>
        /// Drives the Approve button's visibility, so lines without a command show no button.
        /// </summary>
        public bool CanApprove => Approve != null;
    }

    /// <summary>
    /// Layout shared by the four call screens: the main and the small video, the chat, and the
    /// device buttons, all bound by name to the view model. The session starts on the first
    /// appearing; the back button runs the view model's EndSessionCommand.
    /// </summary>
    public abstract class VideoCallPage : LoadingPage
    {
        protected readonly StackLayout TopBar;
        protected readonly StackLayout ActionBar;
        protected readonly StackLayout ControlBar;
        /// <summary>
        /// Backs the chat list; all changes go through the main thread via AddMessage and
        /// ClearMessages.
        /// </summary>
        protected readonly ObservableCollection<ChatLine> Messages = new ObservableCollection<ChatLine>();
        readonly VideoCallType _type;
        /// <summary>
        /// Set on the first OnAppearing so that the session start and Init run once per page, even
        /// when the page appears again.
        /// </summary>
        bool _started;

        /// <summary>
        /// Because the view model is an untyped object, every binding is by property name;
        /// localIsMain chooses which stream fills the screen.
        /// </summary>
        protected VideoCallPage(object viewModel, VideoCallType type, bool localIsMain)
        {
            _type = type;
            BindingContext = viewModel;
            BackgroundColor = Color.Black;
            this.SetBinding(TitleProperty, "Title");

            // For example, with localIsMain true the local stream fills the screen, bound to
            // IsVisibleLocalVideo, and the remote stream goes in the corner.
            var mainVideo = NewVideo(localIsMain ? AgoraConsts.UnknownLocalStreamId : AgoraConsts.UnknownRemoteStreamId, localIsMain ? "IsVisibleLocalVideo" : "IsVisibleRemoteVideo");
            var smallVideo = NewVideo(localIsMain ? AgoraConsts.UnknownRemoteStreamId : AgoraConsts.UnknownLocalStreamId, localIsMain ? "IsVisibleRemoteVideo" : "IsVisibleLocalVideo");
            smallVideo.WidthRequest = 120;
            smallVideo.HeightRequest = 160;
            smallVideo.HorizontalOptions = LayoutOptions.End;
            smallVideo.VerticalOptions = LayoutOptions.Start;
            smallVideo.Margin = new Thickness(0, 60, 10, 0);

            TopBar = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, VerticalOptions = LayoutOptions.Start };

            var chatList = new ListView
            {
                HeightRequest = 180,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                ItemsSource = Messages,
                ItemTemplate = new DataTemplate(() =>
                {
                    var name = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.White };
                    name.SetBinding(Label.TextProperty, nameof(ChatLine.Name));
                    var text = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand };
                    text.SetBinding(Label.TextProperty, nameof(ChatLine.Text));
                    var approve = new Button { Text = "Approva", FontSize = 12 };
                    approve.SetBinding(Button.CommandProperty, nameof(ChatLine.Approve));
                    approve.SetBinding(IsVisibleProperty, nameof(ChatLine.CanApprove));
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 2), Children = { name, text, approve } } };
                })
            };
            // The selection is cleared at once so rows never stay highlighted; the approve button
            // handles the only row action.
            chatList.ItemSelected += (sender, e) => chatList.SelectedItem = null;

            var entry = new Entry { Placeholder = "Scrivi un messaggio", TextColor = Color.White, PlaceholderColor = Color.LightGray, HorizontalOptions = LayoutOptions.FillAndExpand };
            entry.SetBinding(Entry.TextProperty, "OutGoingText");
            var send = new Button { Text = "Invia" };
            send.SetBinding(Button.CommandProperty, "SendCommand");
            var chat = new StackLayout { Children = { chatList, new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0), Children = { entry, send } } } };
            // Only the viewer's screen hides the chat unless the model reports IsInteractive; the
            // other call types always show it.
            if (type == VideoCallType.User)
                chat.SetBinding(IsVisibleProperty, "IsInteractive");

            ActionBar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            ControlBar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Padding = new Thickness(0, 0, 0, 10) };
            // All call screens get these five controls; a view model lacking one of these commands
            // leaves that button without a command.
            AddButton(ControlBar, "Microfono", "AudioMuteCommand");
            AddButton(ControlBar, "Video", "VideoMuteCommand");
            AddButton(ControlBar, "Audio", "SpeakerCommand");
            AddButton(ControlBar, "Camera", "SwitchCameraCommand");
            AddButton(ControlBar, "Chiudi", "EndSessionCommand");

            // With no rows or columns, every child shares the single cell, and later children draw
            // on top: main video, then the small video, the top bar and the bottom stack.
            InnerContent = new Grid
            {
                Children =
                {
                    mainVideo,
                    smallVideo,
                    TopBar,
                    new StackLayout { VerticalOptions = LayoutOptions.End, Children = { chat, ActionBar, ControlBar } }
                }
            };
        }

        AgoraVideoView NewVideo(uint streamId, string visibleBinding)
        {
            var video = new AgoraVideoView { StreamUID = streamId };
            video.SetBinding(IsVisibleProperty, visibleBinding);
            // The tapped video view itself is the command parameter, so VideoTapCommand can tell
            // which of the two views was tapped.
            var tap = new TapGestureRecognizer { CommandParameter = video };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "VideoTapCommand");
            video.GestureRecognizers.Add(tap);
            return video;
        }

        protected Button AddButton(Layout<View> bar, string text, string command, string visibleBinding = null)
        {
            var button = new Button { Text = text, FontSize = 12, TextColor = Color.White, BackgroundColor = Color.FromRgba(0, 0, 0, 0.5) };
            // A null command or visibility name leaves that property unbound; AddCallToAction
            // relies on this and wires its own text binding and click handler.
            if (command != null)
                button.SetBinding(Button.CommandProperty, command);
            if (visibleBinding != null)
                button.SetBinding(IsVisibleProperty, visibleBinding);
            bar.Children.Add(button);
            return button;
        }

        protected Label AddLabel(Layout<View> bar, string textBinding, string visibleBinding = null)
        {
            var label = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, textBinding);
            if (visibleBinding != null)
                label.SetBinding(IsVisibleProperty, visibleBinding);
            bar.Children.Add(label);
            return label;
        }

        /// <summary>
        /// Adds the call-to-action button; the view models keep the target in a plain field, so the
        /// address is read when the button is tapped.
        /// </summary>
        protected void AddCallToAction(Func<string> url)
        {
            var button = AddButton(ActionBar, null, null, "IsEnabledCallToAction");
            button.SetBinding(Button.TextProperty, "BtnCallToAction");
            button.Clicked += (sender, e) =>
            {
                // A null or empty address does nothing on tap; otherwise the system opens it.
                if (!string.IsNullOrEmpty(url()))
                    Device.OpenUri(new Uri(url()));
            };
        }

        protected void AddMessage(string name, string text, string image, Action approve = null)
        {
            // Posted to the main thread so that view model events raised on any thread can add
            // rows.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Declared before it is assigned so the approve command's closure can refer to the
                // line it belongs to.
                ChatLine line = null;
                line = new ChatLine
                {
                    Name = name,
                    Text = text,
                    Image = image,
                    Approve = approve == null ? null : new Command(() =>
                    {
                        approve();
                        // After approving, the row is swapped for a copy with no Approve command,
                        // which hides the button. IndexOf finds the row's current position even if
                        // other messages were added meanwhile.
                        Messages[Messages.IndexOf(line)] = new ChatLine { Name = name, Text = text, Image = image };
                    })
                };
                Messages.Add(line);
            });
        }

        protected void ClearMessages()
        {
            Device.BeginInvokeOnMainThread(() => Messages.Clear());
        }

        /// <summary>
        /// Runs the view model's Init once the engine session has been asked for.
        /// </summary>
        protected abstract void Init();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on every appearance, before the _started check, so coming back from another page
            // marks the call active again after OnDisappearing cleared it.
            AgoraConsts.VideoCallType = _type;
            AgoraConsts.VideoCallInProgress = true;
            if (_started)
                return;
            _started = true;
            // AgoraConsts.CurrentVideoLive has to be set before the page first appears, because
            // its channel, app id and token start the session.
            var live = AgoraConsts.CurrentVideoLive;
            DependencyService.Get<IAgoraService>(DependencyFetchTarget.GlobalInstance).StartSession(live.ChannelName, live.AppID, live.Token);
            Init();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AgoraConsts.VideoCallInProgress = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // The command is looked up by reflection because the view model's type is unknown
            // here. Returning true means the system back button never pops the page itself;
            // closing is left to EndSessionCommand, or nothing happens when the model has no such
            // command.
            var end = (BindingContext?.GetType().GetProperty("EndSessionCommand")?.GetValue(BindingContext)) as ICommand;
            end?.Execute(null);
            return true;
        }
    }
}
