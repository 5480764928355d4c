using Prometheus.FirstTheme.User;
using Prometheus.Navigation;
using Xamarin.Forms;

namespace Prometheus.Core.Utils
{
    /// <summary>
    /// Opens the user's own pages from a push or a link. canOpenMenu true replaces the root page
    /// (as the menu does), false pushes onto the current stack.
    /// </summary>
    public static class RedirectManager
    {
        /// <summary>
        /// crediti opens the Smart Credit list instead of the voucher movements; a non-blank mode
        /// picks the list mode itself, a non-blank tab opens that account tab instead of the list.
        /// </summary>
        public static void GoToUserMoovments(bool crediti, bool canOpenMenu, string mode, string tab)
        {
            if (!string.IsNullOrWhiteSpace(tab))
            {
                GoToUserProfile(canOpenMenu, tab);
                return;
            }
            if (string.IsNullOrWhiteSpace(mode))
            {
                mode = crediti ? "crediti" : "movimenti";
            }
            Show(new global::Prometheus.User.MoovmentListPage(Configs.UserData.iscritto, mode).GetThemedPage(), canOpenMenu);
        }

        /// <summary>
        /// tab takes the codes of Prometheus.GetTabToSelect; blank opens the profile data.
        /// </summary>
        public static void GoToUserProfile(bool canOpenMenu, string tab)
        {
            Show(new global::Prometheus.User.AccountDetailPage(canOpenMenu, global::Prometheus.Prometheus.GetTabToSelect(tab)).GetThemedPage(), canOpenMenu);
        }

        static void Show(Page page, bool canOpenMenu)
        {
            if (canOpenMenu)
            {
                ControllerPage.PushNewRootPage(page);
            }
            else
            {
                ControllerPage.PushNewPage(page);
            }
        }
    }
}
