/*
 * A popup announcing a win. It shows the winning banner image and a text that quotes premio_testo
 * when present, or otherwise the formatted premio amount. The play-again button is hidden and
 * disabled when canPlayAgain is false. The two close handlers only raise OnDismiss, one with empty
 * event args and one with null.
 */
using System;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.SlotMachine.Core
{
    public partial class WinningPopUp : PopupPage, IPopup
    {
        SlotPage _parentPage { get; set; }
        BannerImage _winningBanner { get; set; }
        bool _canPlayAgain { get; set; }
        public WinningPopUp(BannerImage winningBanner, bool canPlayAgain, SlotPage parentPage)
        {
            InitializeComponent();
            BannerImage.Source = winningBanner.file_path;
            PopupTitle.Text = "🤩🤩\n" + Strings.Get("hai_vinto");
            if (!string.IsNullOrWhiteSpace(winningBanner.premio_testo))
            {
                // The prize description is shown in quotes, followed by instructions on how to
                // receive it.
                PopupText.Text = "\"" + winningBanner.premio_testo +"\"\n" + Strings.Get("how_receive");
            }
            else
            {
                PopupText.Text = Strings.Get("vinto_accredito") + "\n" + Prometheus.NumberFormat(winningBanner.premio, true) + " " + Strings.Get("sul_buono");
            }
            _winningBanner = winningBanner;
            _parentPage = parentPage;
            _canPlayAgain = canPlayAgain;
            if(!canPlayAgain)
            {
                PlayAgainButton.IsVisible = false;
                PlayAgainButton.IsEnabled = false;
            }
        }



        /// <summary>
        /// Always 0, with no setter, unlike the other IPopup members.
        /// </summary>
        public int Priority
        {
            get
            {
                return 0;
            }
        }

        public bool isBlocking { get; set; }

        public EventHandler OnDismiss { get; set; }

        public string UUID { get; set; }
        void Close(object sender, EventArgs e)
        {
            OnDismiss?.Invoke(this, new EventArgs());
        }

        void Dismiss(object sender, EventArgs e)
        {
            // Handlers get null args from this path, so they must not dereference them.
            OnDismiss?.Invoke(this, null);
        }
        public bool SkipPopUpShowingRestrictions { get; set; }
    }
}
