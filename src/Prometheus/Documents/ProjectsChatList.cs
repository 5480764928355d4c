/*
 * Lists the user's project folders whose chat flag is set, and opens a ProjectChatPage for the
 * tapped folder. The list is filled at construction from the user data already held in Configs.
 * Each time the page appears, the user data is reloaded from the server and the list is rebuilt on
 * the main thread. A failed reload only clears the loading state and shows an error.
 */
using System.Linq;
using Prometheus.Core.Entities;
using Prometheus.Documents.Chat;
using Prometheus.Navigation;
using Prometheus.Resources;
using Prometheus.UI.Widgets;
using Valsaria.UI.Pages;
using Xamarin.Forms;

namespace Prometheus.Documents
{
    /// <summary>
    /// The user's project folders with the chat enabled; a tap opens the project chat.
    /// </summary>
    public class ProjectsChatList : LoadingPage
    {
        readonly ListView listView;

        public ProjectsChatList()
        {
            Title = Strings.Get("msg_progetti");

            listView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var titolo = new PLabelBold { FontSize = 17, TextColor = Color.FromHex("#333333") };
                    titolo.SetBinding(Label.TextProperty, "titolo");
                    var testo = new PLabel { FontSize = 15, TextColor = Color.FromHex("#333333") };
                    testo.SetBinding(Label.TextProperty, "ShortTesto");
                    return new ViewCell { View = new StackLayout { Padding = 10, Children = { titolo, testo } } };
                })
            };
            listView.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection lets the same row be tapped again.
                listView.SelectedItem = null;
                // The cast holds because LoadView fills the list only with ProgettiCartelle items.
                await ControllerPage.PushNewPage(new ProjectChatPage(((ProgettiCartelle)e.Item).id));
            };
            InnerContent = listView;

            // Shows the cached folders at once, before the reload started in DidAppear finishes.
            LoadView();
            DidAppear += (sender, e) =>
            {
                IsLoading = true;
                // The UI changes in both callbacks are posted to the main thread, because the
                // callbacks are not assumed to run on it.
                Prometheus.LoadUserData(data => Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoading = false;
                    LoadView();
                }), ex =>
                {
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                    Prometheus.DisplayUnknownError(ex);
                });
            };
        }

        void LoadView()
        {
            // If the user data or its folder list is null, ItemsSource becomes null and the list
            // shows nothing.
            listView.ItemsSource = global::Prometheus.Core.Configs.UserData?.progetti_cartelle?.Where(p => p.AbilitaChat).ToList();
        }
    }
}
