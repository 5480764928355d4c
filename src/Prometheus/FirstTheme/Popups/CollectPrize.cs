/*
 * Builds a popup page for collecting a prize, showing the product title and description, an
 * optional quantity field and a row of buttons supplied by the caller. Everything is set up once
 * in the constructor: the XAML layout is loaded, the title and count are stored, the quantity
 * controls are hidden or preset, and the buttons are appended to buttonView. Callers read the
 * chosen amount back through Quantita.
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
    public partial class CollectPrize : ContentPage, IPopup
    {
        public System.EventHandler OnDismiss { get; set; }
        View IPopup.Content => base.Content;
        public bool SkipPopUpShowingRestrictions { get; set; }
        public int Priority { get; set; }
        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";
        public int Quanti { get; set; }

        public string Quantita
        {
            // When Quanti is 1 the entry is hidden, so the getter returns "1" without reading it.
            // For any other count, including 0, it returns the entry's raw text, which may be
            // empty or non-numeric.
            get => Quanti == 1 ? "1" : QuantitaEntry.Text;
            set => QuantitaEntry.Text = value;
        }

        public bool isBlocking { get; set; }

        public IList<Button> Buttons { get; set; }

        public CollectPrize(IList<Button> buttons, string titolo, string testo, int quanti)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }

            this.Content.BackgroundColor = Color.Transparent;
            // A null list becomes an empty one, so the loop below adds no buttons instead of
            // reading Count on null.
            this.Buttons = buttons ?? new List<Button>();

            this.Titolo = titolo;
            Quanti = quanti;
            testoprodotto.Text = testo;
            nomeprodotto.Text = titolo;

            // Only a count of exactly 1 hides the quantity controls. Any other value shows them,
            // with the entry preset to "1".
            if (Quanti == 1)
            {
                QtaLabel.IsVisible = false;
                QuantitaEntry.IsVisible = false;
            }
            else
            {
                QtaLabel.Text = "Specifica la Quantità:";
                QuantitaEntry.Placeholder = "Quantità";
                QuantitaEntry.Text = "1";
            }

            // Buttons are added in list order, and each is forced to a height of 40.
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;

                buttonView.Children.Add(Buttons[i]);
            }
        }
    }
}
