/*
 * Chat page for one Quatarel id, backed by a MainPageViewModel built from the id and the page, and
 * reloaded every five seconds while the page is on screen. As in the other chat, the list is
 * turned upside down, so reaching its last row asks for older messages through the model's paging
 * flags. The input row is hidden when canWrite is false, and the spinner methods toggle and must
 * be called in pairs.
 */
using System;
using System.Linq;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Product.Chat
{
    /// <summary>
    /// Chat of a Quatarel stay on api_chat_quatarel.php. Without canWrite the conversation is
    /// shown read only.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuatarelChatPage : LoadingPage, IChatPage
    {
        public string IdQuatarel { get; set; }
        public string IndiceSede { get; set; }
        public string IdAttivita { get; set; }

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

        MainPageViewModel ViewModel => (MainPageViewModel)BindingContext;

        /// <summary>
        /// Cleared on disappear to stop polling; pollGeneration marks the newest timer so an older
        /// one stops even after updatemessages turns true again.
        /// </summary>
        bool updatemessages = false;
        int pollGeneration = 0;

        public QuatarelChatPage(string id, bool canWrite)
        {
            InitializeComponent();
            IdQuatarel = id;
            MessageControls.IsVisible = canWrite;
            sendButton.Text = "\uF1D8";
            mediaButton.Text = "\uF083";
            sendButton.BackgroundColor = Configs.MainColors[0];
            sendButton.TextColor = Configs.TextColors[0];
            TextViewPlaceHolder = "Nuovo Messaggio";
            MessagesListView.ItemTemplate = new MyDataTemplateSelector();
            // The list is turned upside down, so the newest message, first in the source, sits at
            // the bottom and the last item is the oldest one.
            MessagesListView.Rotation = 180;

            // Assigned before any handler below can use ViewModel, which casts BindingContext.
            BindingContext = new MainPageViewModel(id, this);

            MessagesListView.ItemAppearing += (sender, e) =>
            {
                if (e.Item != null && e.Item == MessagesListView.ItemsSource.Cast<object>().Last())
                    LoadMoreMessages();
            };

            // Each appearance starts a timer that reloads every 5 seconds and keeps running only
            // while the page is visible and no newer appearance has started one. Example: appear
            // (generation 1), leave, appear again (generation 2) within 5 seconds; the first
            // timer's next tick still loads once, then sees 1 against 2 and stops, leaving one
            // timer.
            DidAppear += (sender, args) =>
            {
                updatemessages = true;
                var generation = ++pollGeneration;
                Device.StartTimer(TimeSpan.FromSeconds(5), () => { ViewModel.LoadMessages(); return updatemessages && generation == pollGeneration; });
            };
            DidDisappear += (sender, args) => { updatemessages = false; };
        }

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
        /// The flags make repeated ItemAppearing events for the last row start a single request:
        /// _isLoadingMore blocks further calls until it is cleared.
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
        /// Toggles on the spinner's current visibility, so calls come in pairs around a send.
        /// </summary>
        public void ShowHideSpinnigWheel()
        {
            // While shown, the send button is hidden and the text and media inputs are disabled;
            // the closing call of the pair restores them.
            bool sending = !spinningwheel.IsVisible;
            spinningwheel.IsVisible = sending;
            sendButton.IsVisible = !sending;
            textView.IsEnabled = !sending;
            mediaButton.IsEnabled = !sending;
        }

        /// <summary>
        /// Same pairing rule as the send spinner, around a media upload.
        /// </summary>
        public void ShowHideSpinnigWheelMedia()
        {
            bool sending = !spinningwheelMedia.IsVisible;
            spinningwheelMedia.IsVisible = sending;
            mediaButton.IsVisible = !sending;
            textView.IsEnabled = !sending;
            sendButton.IsEnabled = !sending;
        }
    }
}
