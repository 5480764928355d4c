/*
 * Adapts the themed users list page to IThemedPage, forwarding the whole args array unchanged to
 * its constructor, so the accepted arguments are whatever that page expects.
 */
using Valsaria.UI.Themes;
using Xamarin.Forms;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Community;

namespace Prometheus.Community
{
    public class CommunityUsersListPage : IThemedPage
    {
        public Page GetThemedPage(params object[] args)
        {
            var page = new global::Prometheus.FirstTheme.Community.CommunityUsersListPage(args);
            var currentTheme = Configs.CurrentTheme;
             
            return page;
        } 
    }
}
