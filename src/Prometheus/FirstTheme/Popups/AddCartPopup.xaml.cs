/*
 * Popup page asking for the quantity of a product to add to the cart, with an optional image and
 * gift notice and caller-supplied buttons laid out under the form. The IPopup members are plain
 * properties for whoever shows the popup, and the entered amount is read back through Quantita.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
    /// <summary>
    /// Asks the quantity of a product before adding it to the cart.
    /// </summary>
    public partial class AddCartPopup : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        View IPopup.Content => Content;
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; } = "";
        public bool SkipPopUpShowingRestrictions { get; set; }
        public IList<Xamarin.Forms.Button> Buttons { get; set; }

        /// <summary>
        /// The entered quantity; 0 when the text is not a whole number.
        /// </summary>
        public int Quantita
        {
            // Whole numbers only: "3" gives 3, while blank, "2.5" or "abc" give 0, so 0 also
            // stands for invalid input.
            get { return int.TryParse(QtaEntry.Text, out int qta) ? qta : 0; }
            set { QtaEntry.Text = value.ToString(); }
        }

        public AddCartPopup(IList<Xamarin.Forms.Button> buttons, string titolo, string testo, string dicituraQta, string immagine, string messageGift)
        {
            InitializeComponent();
            Content.BackgroundColor = Color.Transparent;
            // A null list becomes empty, so the loop below and later readers of Buttons always get
            // a list.
            Buttons = buttons ?? new List<Xamarin.Forms.Button>();
            this.titolo.Text = titolo;
            this.testo.Text = testo;
            GiftLabel.Text = messageGift;
            GiftLabel.IsVisible = !string.IsNullOrWhiteSpace(messageGift);
            // The same caption labels the field with a colon and serves as its placeholder without
            // one.
            QtaLabel.Text = dicituraQta + ":";
            QtaEntry.Placeholder = dicituraQta;
            image.IsVisible = !string.IsNullOrWhiteSpace(immagine);
            if (image.IsVisible)
                image.Source = immagine;
            foreach (var button in Buttons)
            {
                // Each button gets a height of 40 and is added in list order.
                button.HeightRequest = 40;
                buttonView.Children.Add(button);
            }
        }
    }
}
