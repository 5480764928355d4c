/*
 * Builds the community intro in code: a cover image, a heading, the HTML introduction from Configs
 * and a join button. The page does not navigate by itself; the join button only raises
 * OpenCommunity for the subscriber to act on.
 */
using System;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Community
{
    /// <summary>
    /// Presents the community; the join button raises OpenCommunity.
    /// </summary>
    public class CommunityIntroPage : BaseContentPage
    {
        public event EventHandler OpenCommunity;

        public CommunityIntroPage()
        {
            Title = "Community";
            var joinButton = new RoundButton { Text = Strings.Get("JoinCommunity"), MainColor = Configs.MainColors[0] };
            // The event is raised with this page as sender instead of the button.
            joinButton.Clicked += (sender, e) => OpenCommunity?.Invoke(this, e);
            InnerContent = new StackLayout
            {
                Padding = 20,
                Spacing = 15,
                Children =
                {
                    new Xamarin.Forms.Image { Source = Configs.CommunityBgImage, HeightRequest = 200, Aspect = Aspect.AspectFill },
                    new Label { Text = Strings.Get("DiscoverCommunity"), FontAttributes = FontAttributes.Bold },
                    new HtmlLabel { Text = Configs.CommunityIntroduction },
                    joinButton
                }
            };
        }
    }
}
