/*
 * Shows a popup page with a title and a body text, both set once in the constructor. Closing is
 * left to the owner: the page does not remove itself, it only raises OnDismiss when the dismiss
 * handler runs.
 */
using System;
using Prometheus.FirstTheme.Resources;
using Prometheus.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.UI.Lotteria.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegolamentoPopup : Rg.Plugins.Popup.Pages.PopupPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }

        public RegolamentoPopup(String Title, String Text)
        {
            InitializeComponent();
            titolo.Text = Title;
            testo.Text = Text;
        }

        /// <summary>
        /// Raises OnDismiss with this popup as sender. With no subscriber nothing happens, so the
        /// popup stays on screen until whoever pushed it removes it.
        /// </summary>
        void DismissClicked(System.Object sender, System.EventArgs e)
        {
            if (OnDismiss != null) OnDismiss.Invoke(this, new System.EventArgs());
        }

    }
}
