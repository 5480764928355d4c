/*
 * Wraps one Comunicazione entity: the constructor keeps it, and GetThemedPage builds the themed
 * communication page for it and stores that page in page before returning it.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Activity;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Activity
{
    public class CommunicationPage : IThemedPage
    {
        public LoadingPage page { get; set; }

        Comunicazione _commToDisplay { get; set; }

        public CommunicationPage(Comunicazione commToDisplay)
        {
            _commToDisplay = commToDisplay;
        }

        public Page GetThemedPage(params object[] args)
        {
            var currentTheme = Configs.CurrentTheme;

            page = new FirstTheme.Activity.CommunicationPage(_commToDisplay);

            return page;
        }
    }
}
