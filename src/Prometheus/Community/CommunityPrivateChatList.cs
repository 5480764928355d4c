/*
 * Adapts the themed CommunityPrivateChatList view to IThemedPage; GetThemedPage ignores its args
 * and returns a new page instance on every call rather than reusing one.
 */
using Valsaria.UI.Themes;
using Xamarin.Forms;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Community;
using Prometheus.Navigation;

namespace Prometheus.Community
{
    public class CommunityPrivateChatList : IThemedPage
    {
        public Page GetThemedPage(params object[] args)
        {
            var page = new global::Prometheus.FirstTheme.Community.CommunityPrivateChatList();
            var currentTheme = Configs.CurrentTheme;
             
            return page;
        } 
    }
}
