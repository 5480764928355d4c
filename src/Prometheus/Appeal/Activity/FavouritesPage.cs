/*
 * Shows the user's favourite activities from api_favourites.php, reloading them every time the
 * page appears. A tap opens the activity's themed showcase page. The response handlers run off the
 * UI thread, so the updates to the page are posted to the main thread.
 */
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Prometheus.Navigation;
using Prometheus.UI.Widgets;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.Appeal.Activity
{
    /// <summary>
    /// The user's favourite activities (api_favourites.php); a tap opens the activity's showcase.
    /// </summary>
    public class FavouritesPage : LoadingPage, IRefreshablePage
    {
        readonly ListView listView;

        public FavouritesPage()
        {
            Title = "Preferiti";
            listView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var nome = new PLabelBold { FontSize = 17, TextColor = Color.FromHex("#333333") };
                    nome.SetBinding(Label.TextProperty, "Name");
                    var slogan = new PLabel { FontSize = 15, TextColor = Color.Gray };
                    slogan.SetBinding(Label.TextProperty, "Slogan");
                    return new ViewCell { View = new StackLayout { Padding = 10, Children = { nome, slogan } } };
                })
            };
            // The item is cast to Activity, so the favourites list is expected to hold Activity
            // objects. The selection is cleared before the push so the row does not stay
            // highlighted.
            listView.ItemTapped += (sender, e) =>
            {
                listView.SelectedItem = null;
                ControllerPage.PushNewPage(new global::Prometheus.Activity.ShowcasePage((global::Prometheus.Core.Entities.Activity)e.Item).GetThemedPage());
            };
            InnerContent = listView;
            // Unlike the other list pages this reloads on every appearance, so a favourite removed
            // elsewhere is gone on return.
            DidAppear += (sender, e) => Refresh();
        }

        public void Refresh()
        {
            IsLoading = true;
            var helper = new HttpHelper();
            helper.Get<FavouritesHttpResponce>("api_favourites.php", new Dictionary<string, string> { { "action", "get" } });
            helper.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<FavouritesHttpResponce>)e).response;
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoading = false;
                    if (response.Success == 1)
                        listView.ItemsSource = response.favourites;
                    else
                        Prometheus.DisplayError(response.Error);
                });
            };
            helper.OnError += (sender, e) =>
            {
                // Only the loading flag is posted to the main thread here; the error display is
                // called directly.
                Device.BeginInvokeOnMainThread(() => IsLoading = false);
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
