/*
 * Loads the notification list from the server and shows either the list or an empty-state view
 * with a retry button. RefreshNotList runs on every appearance and on pull-to-refresh: it sets the
 * list spinner, then calls Refresh, which sends a get_all request. The OnResult callback clears
 * both loading indicators and picks the view. Taps and context-menu deletes go to outside code
 * through the CellSelected and DeleteNotification delegates.
 */
using System;
using System.Collections.ObjectModel;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.FirstTheme.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : LoadingPage, IRefreshablePage
    {
        public SearchNavigationBar SearchNavBar;
        /// <summary>
        /// A successful load replaces this collection with a new one, so any earlier reference to
        /// it stops tracking the list; DeleteRow always removes from the current one.
        /// </summary>
        public ObservableCollection<Notification> DataSource { get; set; } = new ObservableCollection<Notification>();
        public Command refreshCommand;
        /// <summary>
        /// ShowCourtesyMessage builds a new view each time an empty or unsuccessful response
        /// arrives.
        /// </summary>
        ContentView NothingToShowContent { get; set; }

        public NotificationPage()
        {
            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            SearchNavBar = new SearchNavigationBar(true, false);
            SearchNavBar.Title = global::Prometheus.Resources.Strings.Get("Notifications");
            HeaderContent = SearchNavBar;

            HeaderContentView.HeightRequest = 78;

            // The list is fetched again on every appearance, not only the first.
            DidAppear += (sender, e) =>
            {
                RefreshNotList();
            };
        }

        public async void Refresh()
        {
            // If the pull-to-refresh spinner is already showing, the page overlay is not shown as
            // well, so only one indicator is visible.
            if (!listView.IsRefreshing) IsLoading = true;

            try
            {
                var helper = new HttpHelper();
                // The handler is attached before Get is called, so it is in place whenever the
                // result is raised.
                helper.OnResult += (sender, e) =>
                {
                    var callbackE = e as Valsaria.Utils.HttpHelperEventArgs<NotificationHttpResponse>;
                    var response = callbackE.response;

                    // Both indicators are cleared whatever the outcome of the response.
                    listView.IsRefreshing = false;

                    IsLoading = false;
                    // The list is shown only when Success is 1 and at least one notification came
                    // back; a successful but empty reply gets the same empty-state view as a
                    // failure.
                    if (response.Success == 1 && response.Notifications != null && response.Notifications.Count > 0)
                    {
                        DataSource = callbackE.response.Notifications;
                        listView.ItemsSource = DataSource;
                        InnerContent = listView;
                    }
                    else
                    {
                        ShowCourtesyMessage();
                    }
                    // The badge is reset with (false, 0) after every response, shown or not.
                    global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                };
                // The result comes back through OnResult, not as a return value.
                helper.Get<NotificationHttpResponse>("api_notification_list.php", new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "action", "get_all" }
                });
            }
            catch (System.Net.WebException)
            {
                ((WebExceptionHelper)Application.Current).ShowCourtesyPage();
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                ((WebExceptionHelper)Application.Current).ShowCourtesyPage();
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
            }
            catch (Exception ex)
            {
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Unknown errors: the error dialog is awaited first, and only then is the loading
                // overlay cleared.
                await Prometheus.DisplayUnknownError(ex);
                IsLoading = false;
            }
        }
        public async void RefreshNotList()
        {
            // The spinner goes on only when the overlay is off. Example: on first appearance
            // IsLoading is false, so the spinner shows and Refresh then skips the overlay.
            listView.IsRefreshing = !IsLoading;

            Refresh();
        }

        
        /// <summary>
        /// Pull-to-refresh goes through the same path as an appearance.
        /// </summary>
        private void Handle_Refreshing(object sender, EventArgs e)
        {
            RefreshNotList();
        }
        

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with a null item, and this
            // check turns that second call into a no-op.
            if (listView.SelectedItem != null)
            {
                var notification = (Notification)e.SelectedItem;
                CellSelected(this, new NotificationEventArgs(notification));
            }
            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Invoked with the page as sender and a NotificationEventArgs holding the tapped
        /// notification.
        /// </summary>
        public EventHandler CellSelected { get; set; }

        void DeleteRow(object sender, EventArgs e)
        {
            // The cast expects the context-menu item's CommandParameter to hold the row's
            // notification.
            var currentNotification = (Notification)((MenuItem)sender).CommandParameter;
            // Removing from the observable collection updates the list at once. The
            // DeleteNotification delegate, if set, then gets the notification as sender.
            DataSource.Remove(currentNotification);

            if (DeleteNotification != null) DeleteNotification(currentNotification, new EventArgs());
        }
        public EventHandler DeleteNotification { get; set; }
        void ShowCourtesyMessage()
        {
            NothingToShowContent = new ContentView();
            NothingToShowContent.IsVisible = true;

            var nothingToShowLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var topContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 13
            };

            var nothingToShowLabel = new Label()
            {
                Text = FirstTheme.Resources.Strings.Get("NothingToShow"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = Color.Silver
            };

            var button = new Xamarin.Forms.Button()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Image = "refresh.png",
                Opacity = 0.6,
                BackgroundColor = Color.Transparent
            };

            // The retry button calls Refresh directly, so the spinner is not set and the full-page
            // overlay shows.
            button.Clicked += (sender, e) => Refresh();

            topContent.Children.Add(nothingToShowLabel);
            topContent.Children.Add(button);

            nothingToShowLayout.Children.Add(topContent);

            NothingToShowContent.Content = nothingToShowLayout;

            // The swap is posted to the UI thread whichever thread calls this method.
            Device.BeginInvokeOnMainThread(() =>
            {
                InnerContent = NothingToShowContent;
            });
        }
    }

    public class NotificationEventArgs : EventArgs
    {
        public Notification CurrentNotification { get; set; }
        public NotificationEventArgs(Notification notificatio) : base()
        {
            CurrentNotification = notificatio;
        }
    }
}
