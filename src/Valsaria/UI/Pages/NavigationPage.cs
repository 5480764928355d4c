/*
 * Wraps the Xamarin.Forms navigation stack so callers push, pop, open modal pages and remove pages
 * through one object. Popup state, refresh and alert requests are forwarded to whatever page is on
 * top, and each reaches that page only when it implements the matching interface. Popups are shown
 * only through a LoadingPage's Delegate. The CurrentPage setter does not push a page: it pops to
 * the root without animation and then, on the main thread, copies the given page's title, content,
 * background and toolbar items onto the page on top, handing over the delegate when both pages are
 * LoadingPages.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Valsaria.UI.Pages
{
    /// <summary>
    /// Navigation page like Xamarin Forms one with some special overridings:
    /// - push with async transition
    /// </summary>
    public class NavigationPage : Xamarin.Forms.NavigationPage, INavigationController, IPage, IPopupManager, IRefreshablePage
    {

        /// <summary>
        /// Reads false and ignores writes when the top page does not implement IPopupManager.
        /// </summary>
        public bool isShowingPopup
        {
            get
            {
                if (CurrentPage is IPopupManager)
                    return ((IPopupManager)CurrentPage).isShowingPopup;
                else
                    return false;
            }
            set
            {
                if (CurrentPage is IPopupManager)
                    ((IPopupManager)CurrentPage).isShowingPopup = value;
            }
        }

        public Color BarBackgroundColor {
            get
            {
                return base.BarBackgroundColor;
            }
            // The colour is also sent to the platform status bar when an IStatusBarHelper is
            // registered; without one, only the bar colour changes.
            set {

                var statusBarHelper = DependencyService.Get<IStatusBarHelper>();
                if (statusBarHelper!=null)
                    statusBarHelper.SetStatusBarColor(value);

                base.BarBackgroundColor = value;
            }
        }


        public NavigationPage(Xamarin.Forms.Page rootPage) : base(rootPage)
        {
            // The empty back-button title on the root means pages pushed above it show a back
            // arrow with no text; the navigation page takes the root's title.
            NavigationPage.SetBackButtonTitle(rootPage, "");
            Title = rootPage.Title;
        }
			
        /// <summary>
        /// Pushs with the animation a new content page
        /// </summary>
        public Task PushNewPage(Xamarin.Forms.Page page)
        {
            // Each pushed page also gets an empty back-button title, for the page pushed after it.
            NavigationPage.SetBackButtonTitle(page, "");
            return Navigation.PushAsync(page);
        }

        public Task PopBack(bool animated = true)
        {
            return  Navigation.PopAsync(animated);
        }

        /// <summary>
        /// Opens a page on a Modal pane
        /// </summary>
        public Task  OpenModalPage(Xamarin.Forms.Page page)
        {
            return Navigation.PushModalAsync(page);
        }
			
        /// <summary>
        /// Injects a pop click to close a modal type page
        /// </summary>
        public async Task CloseModalPage()
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Remove the page from the nav Stack, for list popup menus
        /// </summary>
        public void RemovePageFromNavStack(Xamarin.Forms.Page page)
        { 
            Navigation.RemovePage(page);
        }


        public void Refresh()
        {
            // Does nothing when the top page is not an IRefreshablePage.
            if(this.CurrentPage is IRefreshablePage)
            {
                ((IRefreshablePage)this.CurrentPage).Refresh();
            }
        }

        /// <summary>
        /// Only a LoadingPage can show popups; otherwise this returns an already completed Task
        /// and nothing is shown.
        /// </summary>
        public Task ShowPopup(IPopup popupToShow)
        {
            if(CurrentPage is LoadingPage)
            {
                LoadingPage loadingPage = (LoadingPage)CurrentPage;
                    
                    return loadingPage.Delegate.ShowPopup(popupToShow);
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// The getter casts the top page directly, so every page on the stack must be a
        /// ContentPage.
        /// </summary>
        public new ContentPage CurrentPage
        {
            get
            {
                return (ContentPage)base.CurrentPage;
            }
            set
            {

                 // The pop is not awaited; the copy below is queued on the main thread and runs
                 // after this setter returns, against whatever page base.CurrentPage is then.
                 base.PopToRootAsync(animated: false);

                Device.BeginInvokeOnMainThread(() =>
                {

                    ((ContentPage)base.CurrentPage).Title = value.Title;
                    ((ContentPage)base.CurrentPage).Content = value.Content;
                    ((ContentPage)base.CurrentPage).BackgroundColor = value.BackgroundColor;

                    ((ContentPage)base.CurrentPage).ToolbarItems.Clear();
                    // Clearing first makes the page on top show exactly the toolbar items of
                    // value, not a mix with its old ones.
                    foreach (ToolbarItem tbi in value.ToolbarItems)
                    {
                        ((ContentPage)base.CurrentPage).ToolbarItems.Add(tbi);
                    }

                    // The value page itself is never pushed. Its delegate moves to the displayed
                    // page, along with the popup flag. ParentPage is repointed so the delegate
                    // drives the page actually shown, and DidAppear then runs against it.
                    if (value is LoadingPage && base.CurrentPage is LoadingPage)
                    {
                        ((LoadingPage)base.CurrentPage).Delegate    =   ((LoadingPage)value).Delegate;

                        ((LoadingPage)base.CurrentPage).isShowingPopup = ((LoadingPage)value).isShowingPopup;

                        ((LoadingPage)value).Delegate.ParentPage       =   (LoadingPage)base.CurrentPage;
                        ((LoadingPage)base.CurrentPage).Delegate.DidAppear();
                    }
                });
            }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            // The alert is shown by the page on top, so the ContentPage cast above applies here
            // too.
            return this.CurrentPage.DisplayAlert(title, message, cancel);
        }
    }
}
