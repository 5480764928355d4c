/*
 * Community opt-in form with a consent switch and editable display name and presentation text,
 * prefilled from the logged-in user. The form is valid only while the switch is on. Editing either
 * text turns the switch on. A button opens the community privacy notice, filled in with the
 * current activity's company data.
 */
using System;

using Prometheus.Core;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class CommunityView : ContentView, ILorvaraValidableView
    {
        public bool CommunityAccepted => CommunitySwitch.IsToggled;

        public string PresentazioneTesto
        {
            get => ((InputView)UserBio).Text;
            set => ((InputView)UserBio).Text = value;
        }

        public string Nomevisualizzato
        {
            get => ((InputView)UserName).Text;
            set => ((InputView)UserName).Text = value;
        }

        public CommunityView()
        {
            InitializeComponent();
            UserBioLabel.Text = global::Prometheus.Resources.Strings.Get("PresentationCommunity");
            CommunityDisclaimer.Text = global::Prometheus.Resources.Strings.Get("JoinCommunity");

            // The fields are prefilled only for a logged-in user; otherwise they keep their XAML
            // defaults.
            if (Configs.IsUserLogged)
            {
                ((InputView)UserName).Text = Configs.GetCurrentUser().nome_community;
                ((InputView)UserBio).Text = Configs.GetCurrentUser().presentazione_iscritto;
            }

            CommunityButton.Text = global::Prometheus.Resources.Strings.Get("DiscoverCommunity").ToUpper();
            CommunityButton.Clicked += (sender, args) =>
            {
                var title = global::Prometheus.Resources.Strings.Get("PrivacyTitle");
                var text = Configs.CommunityPrivacy;
                // Each _TOKEN_ placeholder in the privacy template is replaced by the matching
                // field of the current activity, for example _CITTA_ becomes its citta value.
                text = text.Replace("_SOCIETA_", Configs.CurrentActivity.ActivityData.nome_societa)
                    .Replace("_VIA_", Configs.CurrentActivity.ActivityData.via)
                    .Replace("_CAP_", Configs.CurrentActivity.ActivityData.cap)
                    .Replace("_CITTA_", Configs.CurrentActivity.ActivityData.citta)
                    .Replace("_PROVINCIA_", Configs.CurrentActivity.ActivityData.provincia)
                    .Replace("_EMAIL_", Configs.CurrentActivity.ActivityData.rif_email);
                Prometheus.DisplayAlert(title, text, global::Prometheus.Resources.Strings.Get("readed"));
            };

            CommunitySwitch.Toggled += (sender, args) => { IsValueValid(); };
        }

        public bool IsValueValid()
        {
            return CommunityAccepted;
        }

        /// <summary>
        /// Any edit to the name or bio counts as joining, so the switch is forced on.
        /// </summary>
        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommunitySwitch.IsToggled = true;
        }
    }
}
