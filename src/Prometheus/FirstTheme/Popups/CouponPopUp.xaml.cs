/*
 * Shows a popup for entering a coupon code, with an optional image above the field. The typed code
 * is read and written through Coupon, which wraps CouponEntry. The constructor loads the XAML,
 * sets the fixed title, label and placeholder, and appends the caller's buttons, each 40 high.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Valsaria.Resources;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
    public partial class CouponPopUp : ContentPage, IPopup
    {
        public System.EventHandler OnDismiss { get; set; }
        View IPopup.Content => base.Content;
        public bool SkipPopUpShowingRestrictions { get; set; }
        public int Priority { get; set; }
        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";

        public string Coupon
        {
            get => CouponEntry.Text;
            set => CouponEntry.Text = value;
        }
        public bool isBlocking { get; set; }

        public IList<Button> Buttons { get; set; }

        public CouponPopUp(IList<Button> buttons, string immagine)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }

            this.Content.BackgroundColor = Color.Transparent;
            this.Buttons = buttons ?? new List<Button>();

            this.Titolo = "Inserisci Coupon";
            try
            {
                // A null, empty or whitespace-only argument leaves the image as the XAML defines
                // it. Otherwise the string is converted implicitly to an ImageSource. Any
                // exception from that assignment is caught, so the popup still opens.
                if (!String.IsNullOrWhiteSpace(immagine))
                {
                    image.Source = immagine;
                }
            }
            catch (Exception ex)
            {
            }

            CouponLabel.Text = "Codice Coupon:";
            CouponEntry.Placeholder = "codice";

            // Buttons are added in list order, with no color change, unlike the bordered-button
            // popups.
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;

                buttonView.Children.Add(Buttons[i]);
            }
        }
    }
}
