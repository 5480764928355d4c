/*
 * Shows one conversation through a MainPageViewModel that the constructor creates and binds,
 * passing the page itself as the IChatPage that exposes text, button and spinner members. The
 * message list is turned upside down, so reaching its last row asks for older messages through
 * LoadMoreMessages and the model's paging fields. An action sheet offers closing the chat, which
 * posts chiudi_chat to api_chat.php and pops the page on success, and rating while DaiVoto is set.
 * The spinner methods are toggles and must be called in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using ControllerPage = Prometheus.Navigation.ControllerPage;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Messages.ChatWD
{
    /// <summary>
    /// A member's chat with a venue (or with one recipient). The messages come from the
    /// MainPageViewModel, bound as BindingContext; the list is turned 180 degrees so the newest
    /// message sits at the bottom.
    /// </summary>
    public partial class ChatPageWD : LoadingPage, IChatPage
    {
        public string IndiceSede { get; set; }
        public string IdAttivita { get; set; }
        public string IdDestinatario { get; set; }
        public string senderName { get; set; }
        /// <summary>
        /// Read when the action sheet is built and again when its answer is handled, so the rating
        /// action is offered and acted on only while it is true.
        /// </summary>
        public bool DaiVoto { get; set; }

        bool _chatInterfaceIsEnabled;

        /// <summary>
        /// Switches the send button, media button and text field together; the getter returns the
        /// last value set here, which can differ from the controls after the spinner methods change
        /// them directly.
        /// </summary>
        public bool ChatInterfaceIsEnabled
        {
            get { return _chatInterfaceIsEnabled; }
            set
            {
                _chatInterfaceIsEnabled = value;
                SendButtonEneabled = value;
                MediaButtonEneabled = value;
                textView.IsEnabled = value;
            }
        }

        public bool SendButtonEneabled
        {
            get { return sendButton.IsEnabled; }
            set { sendButton.IsEnabled = value; }
        }

        public bool MediaButtonEneabled
        {
            get { return mediaButton.IsEnabled; }
            set { mediaButton.IsEnabled = value; }
        }

        public string TextViewText
        {
            get { return textView.Text; }
            set { textView.Text = value; }
        }

        public string TextViewPlaceHolder
        {
            get { return textView.Placeholder; }
            set { textView.Placeholder = value; }
        }

        /// <summary>
        /// Null until the constructor sets BindingContext, and a cast error if BindingContext is
        /// later set to another type, so every use must come after that assignment.
        /// </summary>
        MainPageViewModel ViewModel => (MainPageViewModel)BindingContext;

        public ChatPageWD(string indiceSede, string senderName, string initialMessage, string idAttivita, string idDestinatario)
        {
            InitializeComponent();
            Title = senderName;
            IndiceSede = indiceSede;
            this.senderName = senderName;
            IdAttivita = idAttivita;
            IdDestinatario = idDestinatario;
            sendButton.Text = "\uF1D8";
            mediaButton.Text = "\uF083";
            sendButton.BackgroundColor = Configs.MainColors[0];
            sendButton.TextColor = Configs.TextColors[0];
            TextViewPlaceHolder = Strings.Get("PlaceHolderText");
            MessagesListView.ItemTemplate = new Documents.Chat.MyDataTemplateSelector();
            MessagesListView.Rotation = 180;

            // Assigned before the initial message is sent, because SendMessage is reached through
            // ViewModel, which reads BindingContext.
            BindingContext = new MainPageViewModel(indiceSede, senderName, this);
            if (!string.IsNullOrWhiteSpace(initialMessage))
                ViewModel.SendMessage(initialMessage);

            // The last item of the turned list is the oldest one: reaching it loads older pages.
            MessagesListView.ItemAppearing += (sender, e) =>
            {
                // Compares by reference with the source's last element, which in the turned list
                // is the oldest message, shown at the top of the screen.
                if (e.Item != null && e.Item == MessagesListView.ItemsSource.Cast<object>().Last())
                    LoadMoreMessages();
            };
        }

        /// <summary>
        /// Clearing the selection stops rows from staying highlighted and lets the same message be
        /// picked again; the null it sets raises ItemSelected once more, which clears again
        /// harmlessly.
        /// </summary>
        void MyListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
        }

        void MyListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
        }

        public void LoadMessages()
        {
            ViewModel.LoadMessages();
        }

        /// <summary>
        /// The flags make repeated ItemAppearing events for the same last row start a single
        /// request: _isLoadingMore is set before LoadMessages and blocks further calls until it is
        /// cleared.
        /// </summary>
        void LoadMoreMessages()
        {
            if (ViewModel._canLoadMore && !ViewModel._isLoadingMore)
            {
                ViewModel.OldestMessageId = ViewModel._savedoldestid;
                ViewModel._isLoadingMore = true;
                ViewModel.LoadMessages();
            }
        }

        /// <summary>
        /// The "Gestisci" actions: close the conversation, and rate the activity once a message
        /// has been sent or the server allows it.
        /// </summary>
        public async void ShowCustomActionsButtons()
        {
            // This entry is matched by its literal text when the answer comes back, so both places
            // must change together.
            var actions = new List<string> { "Chiudi Conversazione" };
            if (DaiVoto)
                actions.Add(Strings.Get("Dai_voto"));

            // The cancel button returns its own text and a dismissed sheet returns null; neither
            // matches a branch, so nothing happens.
            var action = await DisplayActionSheet("Scegli un'azione", Valsaria.Resources.Strings.Get("Close"), null, actions.ToArray());
            if (action == "Chiudi Conversazione")
                ChiudiChat();
            else if (DaiVoto && action == Strings.Get("Dai_voto"))
                ControllerPage.ShowPopup(new global::Prometheus.Popups.RatingPopup(0, null, Configs.CurrentActivity).GetThemedPopup());
        }

        void ChiudiChat()
        {
            IsLoading = true;
            var httpHelper = new HttpHelper();
            // An unset IdAttivita is sent as an empty string instead of null.
            httpHelper.Post<HttpResponse>("api_chat.php", new Dictionary<string, string> { { "action", "chiudi_chat" } },
                new Dictionary<string, string> { { "indice_sede", IndiceSede }, { "activity_id", IdAttivita ?? "" } });
            // Both handlers clear IsLoading, so the page is not left blocked after either outcome.
            httpHelper.OnResult += async (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;
                // Success leaves the chat by popping the page; any other code shows the server's
                // error and keeps the page open.
                if (response.Success == 1)
                    ControllerPage.PopBack(true);
                else
                    await global::Prometheus.Prometheus.DisplayError(response.Error);
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Toggles the send spinner; calls come in pairs around a send.
        /// </summary>
        public void ShowHideSpinnigWheel()
        {
            // The new state is the inverse of the spinner's visibility: the first call shows it,
            // hides the send button and disables the text and media controls; the second call
            // reverses all of that. An unpaired call leaves the input locked.
            bool show = !spinningwheel.IsVisible;
            spinningwheel.IsVisible = show;
            sendButton.IsVisible = !show;
            textView.IsEnabled = !show;
            mediaButton.IsEnabled = !show;
        }

        /// <summary>
        /// Toggles the upload spinner; calls come in pairs around an upload.
        /// </summary>
        public void ShowHideSpinnigWheelMedia()
        {
            // Mirror of the send spinner, but during an upload the media button is hidden and the
            // send button disabled.
            bool show = !spinningwheelMedia.IsVisible;
            spinningwheelMedia.IsVisible = show;
            mediaButton.IsVisible = !show;
            textView.IsEnabled = !show;
            sendButton.IsEnabled = !show;
        }
    }
}
