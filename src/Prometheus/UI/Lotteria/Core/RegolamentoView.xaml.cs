/*
 * Shows an acceptance switch for a text of rules, with a button that opens that text in a
 * RegolamentoPopup. Callers read RegolamentoAccepted, which always reflects the switch. Calling
 * IsValueValid recolours the label: grey when the switch is on, maroon when it is off. The rules
 * text is kept in a field from the constructor and is only used when the popup is opened.
 */
using System;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.UI.Lotteria.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegolamentoView : ContentView, ILorvaraValidableView
    {
        string _regolamentoTesto { get; set; } = null;

        bool _isRegisterDisclaimer { get; set; } = false;

        public bool IsRegisterDisclaimer
        {
            get => _isRegisterDisclaimer;
            set
            {
                _isRegisterDisclaimer = value;
            }
        }

        /// <summary>
        /// There is no separate backing state: reading or writing goes straight to the switch, so
        /// setting this moves the switch and fires its Toggled handler.
        /// </summary>
        public bool RegolamentoAccepted
        {
            get
            {
                return RegolamentoSwitch.IsToggled;
            }
            set
            {
                RegolamentoSwitch.IsToggled = value;
            }
        }

        public RegolamentoView(string regolamento)
        {

            InitializeComponent();


            _regolamentoTesto = regolamento;
            RegolamentoLabel.Text = "Dichiaro di aver preso visione e di accettare il Regolamento";
            RegolamentoButton.Text = global::Prometheus.Resources.Strings.Get("Read").ToUpper();

            RegolamentoButton.Clicked += (sender, args) =>
            {
                ShowRegolamentoAlert();
            };

            // Recolours only when the switch turns on, which clears a maroon warning. Turning it
            // off leaves the colour as it was until IsValueValid is called again.
            RegolamentoSwitch.Toggled += (sender, args) =>
            {
                if (RegolamentoAccepted)
                {
                    IsValueValid();
                }
            };
        }

        /// <summary>
        /// Returns the acceptance state and shows it on the label, so a failed check turns the
        /// label maroon.
        /// </summary>
        public bool IsValueValid()
        {
            if (RegolamentoAccepted)
            {
                RegolamentoLabel.TextColor = Color.FromHex("#999999");
            }
            else
            {
                RegolamentoLabel.TextColor = Color.Maroon;
            }

            return RegolamentoAccepted;
        }

        /// <summary>
        /// Each call builds a new popup whose OnDismiss removes that same instance with animation.
        /// Neither navigation call is awaited, so this method returns before the popup is shown.
        /// </summary>
        public void ShowRegolamentoAlert()
        {
            var titolo = "REGOLAMENTO";
            var testo = _regolamentoTesto;
            
            RegolamentoPopup popup = new RegolamentoPopup(titolo, testo);
            popup.OnDismiss += (sender, e) =>
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popup, true);
            };

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);


        }



    }
}
