using Prometheus.Navigation;
using Valsaria.UI.Pages;
using Xamarin.Forms;

namespace Prometheus.Appeal.Search
{
    /// <summary>
    /// Home page of the Appeal app: a search bar whose text opens the app search results.
    /// </summary>
    public class SimpleSearchPage : LoadingPage
    {
        public SimpleSearchPage()
        {
            Title = "Ricerca";
            var searchBar = new SearchBar { Placeholder = global::Prometheus.FirstTheme.Resources.Strings.Get("Search") };
            searchBar.SearchButtonPressed += (sender, e) =>
            {
                searchBar.Unfocus();
                if (!string.IsNullOrWhiteSpace(searchBar.Text))
                    ControllerPage.PushNewPage(new global::Prometheus.Navigation.SearchPage(searchBar.Text).GetThemedPage());
            };
            InnerContent = new StackLayout { Padding = 10, Children = { searchBar } };
        }
    }
}
