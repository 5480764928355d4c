/*
 * Hosts the app's navigation: a menu as Master and a Detail page that receives every push, pop,
 * modal and popup call. Detail may implement INavigationController, in which case pushes and bar
 * colours go through it, or be a plain NavigationPage handled directly. Most calls close the menu
 * first so the new content is visible. The last constructed instance is kept in a static field and
 * returned by GetInstance.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Navigation
{
    /// <summary>
    /// Menu (Master) plus a navigation page (Detail); every navigation call goes to the Detail.
    /// </summary>
    public class ControllerPage : MasterDetailPage, IControllerPage
    {
        /// <summary>
        /// Overwritten by each constructor call, so GetInstance returns the latest instance, or
        /// null before any has been built.
        /// </summary>
        static ControllerPage _instance;

        public event EventHandler GoToShowcasePage;

        public static ControllerPage GetInstance()
        {
            return _instance;
        }

        public ControllerPage()
        {
            _instance = this;
        }

        /// <summary>
        /// Null when Detail is absent or does not implement INavigationController; callers then
        /// fall back to Detail.Navigation.
        /// </summary>
        INavigationController DetailController => Detail as INavigationController;

        public Color BarTextColor
        {
            // Color.Default when Detail is not a NavigationPage; setting it then has no effect.
            get { return (Detail as Xamarin.Forms.NavigationPage)?.BarTextColor ?? Color.Default; }
            set { if (Detail is Xamarin.Forms.NavigationPage) ((Xamarin.Forms.NavigationPage)Detail).BarTextColor = value; }
        }

        public Color BarBackgroundColor
        {
            get { return (Detail as Xamarin.Forms.NavigationPage)?.BarBackgroundColor ?? Color.Default; }
            set
            {
                // INavigationController wins when Detail implements it; otherwise a plain
                // NavigationPage gets the colour directly, and any other Detail ignores it.
                if (DetailController != null) DetailController.BarBackgroundColor = value;
                else if (Detail is Xamarin.Forms.NavigationPage) ((Xamarin.Forms.NavigationPage)Detail).BarBackgroundColor = value;
            }
        }

        public Task PushNewPage(Page page)
        {
            // Closes the menu so the pushed page is not left behind it.
            IsPresented = false;
            if (DetailController != null)
                return DetailController.PushNewPage(page);
            return Detail.Navigation.PushAsync(page);
        }

        public Task PopBack(bool animated = true)
        {
            return Detail.Navigation.PopAsync(animated);
        }

        public Task OpenModalPage(Page page)
        {
            return Detail.Navigation.PushModalAsync(page);
        }

        public async Task CloseModalPage()
        {
            await Detail.Navigation.PopModalAsync();
        }

        public void RemovePageFromNavStack(Page page)
        {
            Detail.Navigation.RemovePage(page);
        }

        public void ReturnToRootPage()
        {
            IsPresented = false;
            // Pops nothing itself; whatever subscribes to GoToShowcasePage decides how to get
            // back.
            GoToShowcasePage?.Invoke(this, EventArgs.Empty);
        }

        public void PushNewRootPage(Page page, bool overwriteRootPage)
        {
            IsPresented = false;
            // Without overwrite, an existing Detail just gets the page pushed on its stack; with
            // overwrite, or while there is no Detail yet, the whole stack is replaced by a new
            // navigation page using the first configured main and text colours.
            if (!overwriteRootPage && Detail != null)
            {
                PushNewPage(page);
                return;
            }
            Detail = new Valsaria.UI.Pages.NavigationPage(page)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
        }

        public bool isShowingPopup
        {
            // False when Detail cannot manage popups; setting it then does nothing.
            get { return (Detail as IPopupManager)?.isShowingPopup ?? false; }
            set { if (Detail is IPopupManager) ((IPopupManager)Detail).isShowingPopup = value; }
        }

        /// <summary>
        /// The page on screen shows the popup; null when it cannot.
        /// </summary>
        public Task ShowPopup(IPopup popupToShow)
        {
            IsPresented = false;
            return (Detail as IPopupManager)?.ShowPopup(popupToShow);
        }
    }
}
