using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Prometheus.Core.ViewModels;
using Prometheus.Navigation;
using Prometheus.UtilityPages.Core;

namespace Prometheus.UtilityPages {
    /// <summary>
    /// The page of a DynamicBlockPage: each block is built from its xml with the block as binding
    /// context, sections are appended as they arrive, and scrolling to the bottom asks for the next
    /// one through LoadItems while CanLoadMore is set.
    /// </summary>
    public class TableViewBlockPage : BaseContentPage {

        readonly DynamicBlockPage _owner;
        readonly StackLayout _cells;
        readonly Label _connectionError;

        public EventHandler LoadItems { get; set; }

        public bool CanLoadMore { get; set; } = true;

        public SearchNavigationBar SearchNavBar;

        public TableViewBlockPage(DynamicBlockPage owner, bool isRootPage, bool isModalPage, EventHandler onClosed)
        {
            _owner = owner;

            _connectionError = new Label
            {
                Text = Strings.Get("ConnectionError"),
                BackgroundColor = Color.FromHex("#B00020"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = 5,
                IsVisible = false
            };
            _cells = new StackLayout { Spacing = 0 };
            _cells.Children.Add(_connectionError);
            InnerContent = _cells;

            ScrollViewDidScrollToBottom += (sender, e) =>
            {
                if (CanLoadMore)
                    LoadItems?.Invoke(this, EventArgs.Empty);
            };

            // A page in the app's navigation gets the search bar, as WebViewPage does; a modal one
            // gets its own close button instead.
            if (!isModalPage)
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
                SearchNavBar = new SearchNavigationBar(isRootPage, false);
                HeaderContent = SearchNavBar;
                HeaderContentView.HeightRequest = 78;
            }
            else if (!isRootPage)
            {
                ToolbarItems.Add(new ToolbarItem(Strings.Get("Close"), "Close.png", async () =>
                {
                    await ControllerPage.CloseModalPage();
                    onClosed?.Invoke(this, EventArgs.Empty);
                }));
            }
        }

        public void Refresh()
        {
            _owner.Refresh();
        }

        public void ResetCells()
        {
            _cells.Children.Clear();
            _cells.Children.Add(_connectionError);
        }

        public void AddCells(List<DynamicPageViewModel> blocks)
        {
            HideCourtesyMessage();

            foreach (var block in blocks)
            {
                if (block.IsLoader || string.IsNullOrWhiteSpace(block.xml))
                    continue;

                block.FromPage = this;
                var view = new ContentView().LoadFromXaml(block.xml);
                view.BindingContext = block;
                _cells.Children.Add(view);
            }
        }

        public void SetTitle(string title)
        {
            Title = title;
            if (SearchNavBar != null)
                SearchNavBar.Title = title;
        }

        public void SetBackgroundColor(string color)
        {
            if (!string.IsNullOrWhiteSpace(color))
                BackgroundColor = Color.FromHex(color);
        }

        /// <summary>
        /// Blank arguments fall back to the "NothingToShow" text and sleep.png; the refresh button
        /// reloads the page from the first section.
        /// </summary>
        public void ShowCourtesyMessage(string message = null, string imageSource = null, bool canRefresh = true)
        {
            if (string.IsNullOrWhiteSpace(message))
                message = global::Prometheus.FirstTheme.Resources.Strings.Get("NothingToShow");

            if (string.IsNullOrWhiteSpace(imageSource))
                imageSource = "sleep.png";

            var courtesyView = new CourtesyView(message, imageSource, canRefresh);
            courtesyView.RefreshClicked += (sender, e) => Refresh();

            InnerContent = courtesyView;
        }

        public void HideCourtesyMessage()
        {
            if (InnerContent != _cells)
                InnerContent = _cells;
        }

        public void ShowConnectionErrorMessage()
        {
            _connectionError.IsVisible = true;
        }

        public void HideConnectionErrorMessage()
        {
            _connectionError.IsVisible = false;
        }
    }
}
