/*
 * Shows a privacy consent switch, a label naming the current activity's company, and a button that
 * opens the privacy text in a PrivacyPopup. PrivacyAccepted mirrors the switch. IsValueValid
 * returns that value and colours the label grey when accepted and maroon when not. Turning the
 * switch on runs IsValueValid again, so an earlier maroon warning clears; turning it off does not
 * recolour the label. IsRegisterDisclaimer selects which activity disclaimer ShowPrivacyAlert
 * prefers.
 */
using System;
using Prometheus.Core;
using Prometheus.Resources;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class PrivacyView : ContentView, ILorvaraValidableView
    {
        bool _isRegisterDisclaimer { get; set; }
        public bool IsRegisterDisclaimer {
            get
            {
                return _isRegisterDisclaimer;
            }
            set
            {
                _isRegisterDisclaimer = value;
            }
        }
        public bool PrivacyAccepted
        {
            get
            {
                return PrivacySwitch.IsToggled;
            }
            set
            {
                PrivacySwitch.IsToggled = value;
            }
        }

        public PrivacyView()
        {
            InitializeComponent();

            // The label is the localized disclaimer prefix followed directly by the company name.
            PrivacyLabel.Text = Strings.Get("Disclaimer") + global::Prometheus.Core.Configs.CurrentActivity.ActivityData.nome_societa;
            PrivacyButton.Text = Strings.Get("Read").ToUpper();
            
            PrivacyButton.Clicked += (sender, args) => {
                ShowPrivacyAlert();
            };

            PrivacySwitch.Toggled += (sender, args) => {
                if (PrivacyAccepted)
                {
                    IsValueValid();
                }               
            };

        }

        public bool IsValueValid()
        {
            bool result = PrivacyAccepted;

            if (result)
            {
                PrivacyLabel.TextColor = Color.FromHex("#999999");
            } else
            {
                PrivacyLabel.TextColor = Color.Maroon;
            }

            return result;

        }

        public void ShowPrivacyAlert()
        {
            string PrivacyTitle = Strings.Get("PrivacyTitle");

            // The underscore-delimited placeholders in the configured privacy template are filled
            // with the current activity's data.
            string PrivacyMessage = Configs.PrivacyNew;
            PrivacyMessage = PrivacyMessage.Replace("_SOCIETA_", global::Prometheus.Core.Configs.CurrentActivity.ActivityData.nome_societa);
            PrivacyMessage = PrivacyMessage.Replace("_VIA_", global::Prometheus.Core.Configs.CurrentActivity.ActivityData.via);
            PrivacyMessage = PrivacyMessage.Replace("_CAP_", global::Prometheus.Core.Configs.CurrentActivity.ActivityData.cap);
            PrivacyMessage = PrivacyMessage.Replace("_CITTA_", global::Prometheus.Core.Configs.CurrentActivity.ActivityData.citta);
            PrivacyMessage = PrivacyMessage.Replace("_PROVINCIA_", global::Prometheus.Core.Configs.CurrentActivity.ActivityData.provincia);
            PrivacyMessage = PrivacyMessage.Replace("_EMAIL_", global::Prometheus.Core.Configs.CurrentActivity.ActivityData.rif_email);

            // When the registration or activity disclaimer chosen by IsRegisterDisclaimer is
            // non-blank, its HTML form replaces the filled template entirely; otherwise the
            // template is shown.
            if(IsRegisterDisclaimer && !String.IsNullOrWhiteSpace(global::Prometheus.Core.Configs.CurrentActivity.DisclaimerRegistrazione))
            {
                PrivacyMessage = global::Prometheus.Core.Configs.CurrentActivity.HtmlDisclaimerRegistrazione;
            }
            else if(!IsRegisterDisclaimer && !String.IsNullOrWhiteSpace(global::Prometheus.Core.Configs.CurrentActivity.ActivityDisclaimer))
            {
                PrivacyMessage = global::Prometheus.Core.Configs.CurrentActivity.HtmlActivityDisclaimer;
            }

            PrivacyPopup popup = new PrivacyPopup(PrivacyTitle,PrivacyMessage);

            // The popup only raises OnDismiss, so this handler removes it from the popup stack.
            popup.OnDismiss += (sender, e) => {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popup, true);
            };

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup,true);
        }
    }
}
