/*
 * A popup page that shows a title and a text. DismissClicked only raises OnDismiss, so removing
 * the page from the popup stack is left to the subscriber, as PrivacyView does.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class PrivacyPopup : Rg.Plugins.Popup.Pages.PopupPage, Valsaria.UI.Pages.IPopup
    {
        /// <summary>
        /// Exposes the page's own Content through the explicitly implemented IPopup member.
        /// </summary>
        View Valsaria.UI.Pages.IPopup.Content { get { return Content; } }

        public PrivacyPopup(string Title, string Text)
        {
            InitializeComponent();
            titolo.Text = Title;
            testo.Text = Text;
        }

        private void DismissClicked(object sender,EventArgs e)
        {
            if(OnDismiss != null)
            {
                OnDismiss.Invoke(this,new EventArgs());
            }
        }

        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
    }
}
