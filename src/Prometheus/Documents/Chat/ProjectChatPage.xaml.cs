/*
 * Shows a project's chat on a page whose list, input box and buttons are driven by a
 * MainPageViewModel built from the project id and this page. While the page is visible, it polls
 * for new messages every five seconds. It asks the view model for older messages when the
 * collection's last row comes into view. The view model changes page state through the wrapper
 * properties and the spinner toggles, which lock input while work runs.
 */
using Acr.UserDialogs;
using Prometheus.Core.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prometheus.Documents.Chat 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectChatPage : LoadingPage, IChatPage
    {
        public List<Messaggio> lista_messaggi_chat { get; set; }
        public String LastMessage { get; set; }
        public string IdAttivita { get; set; }
        public string senderName { get; set; }
        public string IdIscritto { get; set; }
        public string SessioneIscritto { get; set; }
        public string Api = "api_chat_progetto.php";
        public ToolbarItem actions { get; set; }
        public string ImmagineGruppo { get; set; }
        public string senderID { get; set; } = "1";
        public string _idProgetto = "";
        public string IdUtenteSelected = "";
        private bool _canScrollToBottom { get; set; } = true;

        /// <summary>
        /// These wrappers map onto named XAML controls, so code holding the page, such as the view
        /// model, can change the controls without referring to them directly.
        /// </summary>
        public bool SendButtonEneabled
        {
            get { return this.sendButton.IsEnabled; }
            set { this.sendButton.IsEnabled = value; }
        }

        public bool SendButtonVisible
        {
            get { return this.sendButton.IsVisible; }
            set { this.sendButton.IsVisible = value; }
        }

        public bool SpinningWheelVisible
        {
            get { return this.spinningwheel.IsVisible; }
            set { this.spinningwheel.IsVisible = value; }
        }

        public bool SpinningWheelMediaVisible
        {
            get { return this.spinningwheelMedia.IsVisible; }
            set { this.spinningwheelMedia.IsVisible = value; }
        }

        public bool MediaButtonEneabled
        {
            get { return this.mediaButton.IsEnabled; }
            set { this.mediaButton.IsEnabled = value; }
        }

        public string IdProgetto
        {
            get { return this._idProgetto; }
            set { this._idProgetto = value; }
        }
        public bool IsTextViewEneabled
        {
            get { return this.textView.IsEnabled; }
            set { this.textView.IsEnabled = value; }
        }
        public string TextViewText
        {
            get { return this.textView.Text; }
            set { this.textView.Text = value; }
        }
        public string TextViewPlaceHolder
        {
            get { return this.textView.Placeholder; }
            set { this.textView.Placeholder = value; }
        }
        public ProjectChatPage (string id_progetto_chat)
        {
            {
                InitializeComponent();
                Title = senderName;
                IdProgetto = id_progetto_chat;
                Dialogs = Acr.UserDialogs.UserDialogs.Instance;
                var context = new MainPageViewModel(id_progetto_chat, this);
                BindingContext = context;

                // When the row appearing is the final element of the bound ObservableCollection,
                // older messages are requested. The cast assumes ItemsSource is that collection
                // type.
                MessagesListView.ItemAppearing += (sender, e) =>
                {
                    if (e.Item != null && e.Item == ((ObservableCollection<Messaggio>)MessagesListView.ItemsSource).Last())
                    {
                        this.LoadMoreMessages();
                    }
                };


                // Rotating the list 180 degrees flips it, so the collection's last element sits at
                // the visual top, where scrolling upward reaches it.
                MessagesListView.Rotation = 180;

                InfoStack.BackgroundColor = Color.FromHex("#333333");
                InfoLabel.Text = "Chat Progetto";
                sendButton.Text = "\uF1D8";
                mediaButton.Text = "\uF083";
                sendButton.BackgroundColor = Color.FromHex("#333333");

                Prometheus.TrackEvent("(ADMIN) Page: \"Project Chat Page\" visited (BraviroChatPageWD)");

                // Each appearance starts a new five-second timer and bumps pollGeneration. The
                // callback keeps the timer alive only while the page is shown and no newer timer
                // exists. For example, appearing, disappearing and appearing again leaves only
                // generation 2 polling.
                DidAppear += (sender, args) => { updatemessages = true; var generation = ++pollGeneration;
                    Device.StartTimer(TimeSpan.FromSeconds(5), () => { context.LoadMessages(); return updatemessages && generation == pollGeneration; });
                };

                DidDisappear += (sender, args) => { updatemessages = false; };
             }
        }
        /// <summary>
        /// Clearing the selection in both handlers keeps tapped rows from staying highlighted.
        /// </summary>
        void MyListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            this.MessagesListView.SelectedItem = null;
        }
        void MyListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            this.MessagesListView.SelectedItem = null;
        }

        bool updatemessages = false;
        int pollGeneration = 0;

        public void LoadMessages()
        {
            ((MainPageViewModel)this.BindingContext).LoadMessages();
        }
        /// <summary>
        /// The view model's flags let only one older-page request run at a time, and none once more
        /// can't be loaded. It sets OldestMessageId to the saved oldest id, then reuses
        /// LoadMessages, and turns off scrolling to the bottom for this load.
        /// </summary>
        public void LoadMoreMessages()
        {
            var vm = (MainPageViewModel)this.BindingContext;

            if (!vm._canLoadMore || vm._isLoadingMore)
            {
                return;
            }

            vm.OldestMessageId = vm._savedoldestid;
            vm._isLoadingMore = true;
            this._canScrollToBottom = false;
            vm.LoadMessages();
        }
        public async void ShowCustomActionsButtons()
        {
        }
        protected IUserDialogs Dialogs { get; }
        public string IndiceSede { get; set; }

        /// <summary>
        /// The prompt can't be cancelled, so the user must confirm it; the returned text may still
        /// be empty.
        /// </summary>
        public async Task<string> DislayInputTextAlert(string Title, string Placeholder)
        {

            PromptResult result = await Dialogs.PromptAsync(new PromptConfig().SetTitle(Title).SetPlaceholder(Placeholder).SetCancellable(false));

            return result.Text;
        }
        /// <summary>
        /// This toggles based on the spinner's current visibility. One call hides Send, shows the
        /// spinner and disables typing and the media button; the next call restores them, so calls
        /// must come in pairs.
        /// </summary>
        public void ShowHideSpinnigWheel()
        {
            if (SpinningWheelVisible == false)
            {
                SendButtonVisible = false; SpinningWheelVisible = true; textView.IsEnabled = false; mediaButton.IsEnabled = false;
            }
            else
            {
                SendButtonVisible = true; SpinningWheelVisible = false; textView.IsEnabled = true; mediaButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// The same pairing rule applies to the media spinner, which hides the media button and
        /// disables Send.
        /// </summary>
        public void ShowHideSpinnigWheelMedia()
        {
            if (SpinningWheelMediaVisible == false)
            {
                mediaButton.IsVisible = false; SpinningWheelMediaVisible = true; textView.IsEnabled = false; sendButton.IsEnabled = false;
            }
            else
            {
                mediaButton.IsVisible = true; SpinningWheelMediaVisible = false; textView.IsEnabled = true; sendButton.IsEnabled = true;
            }
        }

    }

    public class BaseViewModel : INotifyPropertyChanged
    {
        string title;
        bool isBusy;
        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so Title's setter raises "Title".
        /// The event fires on every set, even when the value doesn't change.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
