using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Navigation
{
    /// <summary>
    /// Tabs drawn by Forms on every platform; a badge is shown after the tab title.
    /// </summary>
    public class SharedTabbedPage : TabbedPage, IBadgedTabbedPage
    {
        readonly Dictionary<Page, string> _titles = new Dictionary<Page, string>();

        public Color MainColor
        {
            get { return BarBackgroundColor; }
            set { BarBackgroundColor = value; }
        }

        public Color TextColor
        {
            get { return BarTextColor; }
            set
            {
                BarTextColor = value;
                SelectedTabColor = value;
                UnselectedTabColor = value.MultiplyAlpha(0.6);
            }
        }

        public void SetBadgeNumber(int index, string badge)
        {
            var page = Children[index];
            if (!_titles.ContainsKey(page))
                _titles[page] = page.Title;
            page.Title = string.IsNullOrEmpty(badge) ? _titles[page] : $"{_titles[page]} ({badge})";
        }
    }

    /// <summary>
    /// Tabs drawn by the platform (used on iOS).
    /// </summary>
    public class NativeTabbedPage : SharedTabbedPage
    {
    }
}
