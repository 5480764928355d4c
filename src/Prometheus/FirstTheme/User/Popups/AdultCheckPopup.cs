/*
 * Agree/decline popup asking the user to continue registration only if adult, with a localized
 * warning title and text and a custom background color.
 */
using Prometheus.FirstTheme.Popups;
using Prometheus.FirstTheme.Resources;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Popups
{
    public class AdultCheckPopup : AgreeDeclinePopup
    {
        public AdultCheckPopup() : base()
        {
            Title = Valsaria.Resources.Strings.Get("Warning");
            Text = global::Prometheus.FirstTheme.Resources.Strings.Get("ContinueRegistrationIfAdult");
            Content.BackgroundColor = Color.FromHex("#E5FFFFFF");
        }
    }
}
