/*
 * Builds the themed community intro page and wires its OpenCommunity event: each raise passes a
 * callback to GenericHelpers.CheckCommunity, and that callback builds a CommunityUserDetailPage
 * and hands its page to ControllerPage.PushNewRootPage.
 */
using System;
using Valsaria.UI.Themes;
using Xamarin.Forms;
using Prometheus.Core;
using Prometheus.Resources;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.UI;

using Prometheus.FirstTheme.Community;

namespace Prometheus.Community
{
    public class CommunityIntroPage : IThemedPage
    {
        public Page GetThemedPage(params object[] args)
        {
            var page = new global::Prometheus.FirstTheme.Community.CommunityIntroPage();
            var currentTheme = Configs.CurrentTheme;

            page.OpenCommunity += (object sender,EventArgs e) =>
            {
                GenericHelpers.CheckCommunity(() =>
                {
                    // No user is passed, so the detail page's constructor falls back to
                    // Configs.GetCurrentUser().
                    var communityUserDetailPage = new CommunityUserDetailPage();
                    var control = communityUserDetailPage.GetThemedPage();
                    ControllerPage.PushNewRootPage(control);
                });
            };   

            return page;
        } 
    }
}
