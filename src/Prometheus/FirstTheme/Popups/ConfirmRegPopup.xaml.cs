/*
 * Shows a popup that confirms a registration: it tells the user that a 6-digit code was sent to
 * the given email and collects that code in CodeEntry, which is read and written through Code. The
 * constructor loads the XAML and sets the fixed title and message. It then adds the caller's
 * bordered buttons, tinting each one from the configured main colors. Username and IdUsername are
 * plain properties that this class leaves unset.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Valsaria.Resources;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
    public partial class ConfirmRegPopup : ContentPage, IPopup
    {
        public System.EventHandler OnDismiss { get; set; }
        View IPopup.Content => base.Content;
        public bool SkipPopUpShowingRestrictions { get; set; }
        public int Priority { get; set; }
        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";

        public string Code
        {
            get => CodeEntry.Text;
            set => CodeEntry.Text = value;
        }

        public string Username { get; set; }
        public string IdUsername { get; set; }

        public bool isBlocking { get; set; }

        public IList<MyBorderedButton> Buttons { get; set; }

        public ConfirmRegPopup(IList<MyBorderedButton> buttons, string email)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }

            this.Content.BackgroundColor = Color.Transparent;
            this.Buttons = buttons ?? new List<MyBorderedButton>();

            Titolo = "Valida registrazione";
            // The email is concatenated as given. A null email leaves a gap in the message,
            // because string concatenation treats null as empty.
            testo.Text = "Controlla la tua mail " + email + ". Ti abbiamo inviato un codice a 6 cifre per validare la tua registrazione.\n";

            titolo.Text = Titolo;

            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;
                // Colors cycle by index modulo 4. Buttons 0 to 3 take colors 0 to 3, and a fifth
                // button (i = 4) reuses color 0, so MainColors is expected to hold at least four
                // entries.
                Buttons[i].MainColor = Configs.MainColors[i % 4];
                buttonView.Children.Add(Buttons[i]);
            }
        }
    }
}
