/*
 * Wraps the themed user detail page behind IThemedPage and fixes at construction which user it
 * shows; GetThemedPage then ignores its args and builds a new page for that same user on every
 * call.
 */
using Valsaria.UI.Themes;
using Xamarin.Forms;

using Valsaria.UI.Widgets;

using Prometheus.UI;
using Prometheus.UI.Widgets;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Resources;
using Prometheus.Navigation;
 
using Prometheus.FirstTheme.Community;

namespace Prometheus.Community
{
    public class CommunityUserDetailPage : IThemedPage
    {
        Core.Entities.User _userToDisplay { get; set; }

        public CommunityUserDetailPage(Core.Entities.User userToDisplay = null)
        {
            // Passing null, or no argument, shows the user returned by Configs.GetCurrentUser()
            // instead.
            if (userToDisplay == null)
                userToDisplay = Configs.GetCurrentUser();
            _userToDisplay = userToDisplay;
        }

        public Page GetThemedPage(params object[] args)
        {
            var page = new global::Prometheus.FirstTheme.Community.CommunityUserDetailPage(_userToDisplay);
            var currentTheme = Configs.CurrentTheme;
    
            return page;
        }
    }  
}
