/*
 * Shows search results for the given text in a list whose rows are chosen by type: real results, a
 * no-results row and a heading row. The page starts in the loading state until a caller fills
 * SearchResults. Picking a result raises ItemSelected with the item itself as sender.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Navigation
{
    public partial class SearchPage : LoadingPage, ISearchPage
    {
        public event EventHandler ItemSelected;

        List<object> _searchResults;

        /// <summary>
        /// Results, then a NoResultObject when nothing matched, then a plain object heading the
        /// related results.
        /// </summary>
        public List<object> SearchResults
        {
            get { return _searchResults; }
            set
            {
                // Replaces ItemsSource wholesale; later changes to the same list are not seen by
                // the view unless the property is set again.
                _searchResults = value;
                listView.ItemsSource = value;
            }
        }

        public SearchPage(string searchText)
        {
            InitializeComponent();
            Title = searchText;
            listView.ItemTemplate = new SearchTemplateSelector();
            // Loading is shown from construction, before any results are set.
            IsLoading = true;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with null, which stops here.
            if (e.SelectedItem == null)
                return;
            // The sender is the chosen item, not the page or the list; the EventArgs carry
            // nothing.
            ItemSelected?.Invoke(e.SelectedItem, EventArgs.Empty);
            listView.SelectedItem = null;
        }

        class SearchTemplateSelector : DataTemplateSelector
        {
            /// <summary>
            /// The templates are built once per selector, so each kind of row always maps to the
            /// same DataTemplate instance.
            /// </summary>
            readonly DataTemplate resultTemplate = new DataTemplate(() =>
            {
                var cell = new TextCell();
                cell.SetBinding(TextCell.TextProperty, "titolo");
                cell.SetBinding(TextCell.DetailProperty, "sottotitolo");
                return cell;
            });

            /// <summary>
            /// A disabled row with fixed text; its detail shows the SearchText of the
            /// NoResultObject.
            /// </summary>
            readonly DataTemplate noResultTemplate = new DataTemplate(() =>
            {
                var cell = new TextCell { IsEnabled = false, Text = global::Prometheus.Resources.Strings.Get("NoSearchResults") };
                cell.SetBinding(TextCell.DetailProperty, "SearchText");
                return cell;
            });

            readonly DataTemplate titleTemplate = new DataTemplate(() => new TextCell { IsEnabled = false, Text = global::Prometheus.Resources.Strings.Get("GlobalResultsFound") });

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                if (item is SearchResult)
                    return resultTemplate;
                if (item is NoResultObject)
                    return noResultTemplate;
                // Any other object, a plain object included, gets the disabled heading row.
                return titleTemplate;
            }
        }
    }
}
