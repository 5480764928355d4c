/*
 * Lists community members and opens the detail page of a tapped one. The server call receives
 * args[0] as a member id to narrow the list, or an empty string when no args are given.
 */
using Prometheus.FirstTheme.Community.Core;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using UserEntity = Prometheus.Core.Entities.User;

namespace Prometheus.FirstTheme.Community
{
    /// <summary>
    /// Community members; args[0], when given, is the id of the one member to show.
    /// </summary>
    public class CommunityUsersListPage : LoadingPage
    {
        readonly ListView listView;

        public CommunityUsersListPage(object[] args)
        {
            Title = global::Prometheus.Resources.Strings.Get("utenti");
            listView = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(CommunityUserCell)) };
            listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;
                // The detail page comes from GetThemedPage on the CommunityUserDetailPage type of
                // another namespace, not from this namespace's class directly.
                var page = new global::Prometheus.Community.CommunityUserDetailPage((UserEntity)e.SelectedItem).GetThemedPage();
                listView.SelectedItem = null;
                global::Prometheus.Navigation.ControllerPage.PushNewPage(page);
            };
            InnerContent = listView;

            // For example, args of { 42 } send "42", and null or an empty array send an empty
            // string, while { null } sends null.
            var userId = args != null && args.Length > 0 ? args[0]?.ToString() : "";
            IsLoading = true;
            global::Prometheus.Prometheus.LoadSingleCommunityUserById(userId, (response) =>
            {
                IsLoading = false;
                if (response.Success == 1)
                    listView.ItemsSource = response.utenti;
                else
                    global::Prometheus.Prometheus.DisplayError(response.Error);
            }, (ex) =>
            {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(ex);
            });
        }
    }
}
