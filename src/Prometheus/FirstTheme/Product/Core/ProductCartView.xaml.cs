/*
 * Fills one booked-product row: image, name, fields, price, quantity, status text, colour and
 * icon, and a delete button. A price other than "0.00" uses the first theme colour, while a zero
 * or missing price is silver. A status of "cancellata" also forces silver. DelClicked passes the
 * click on to DelProd with this view as the sender, and the owner can read CurrentProduct from it.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class ProductCartView : ContentView
    {

        public global::Prometheus.Core.Entities.ProdottiPrenotazione CurrentProduct { get; set; }

        public ProductCartView(global::Prometheus.Core.Entities.ProdottiPrenotazione ProdToDisplay)
        {
            InitializeComponent();

            prodImg.Source = ProdToDisplay.GetPreviewMini;
            prodName.Text = ProdToDisplay.nome;
            if (ProdToDisplay.fields != null && ProdToDisplay.fields.Count > 0)
            {
                prodFeautures.Text = "";
                // Fields are joined with newlines and no trailing newline: three fields give
                // "a\nb\nc".
                for (int i = 0; i < ProdToDisplay.fields.Count; i++)
                {
                    prodFeautures.Text += ProdToDisplay.fields[i];
                    if (i != ProdToDisplay.fields.Count - 1)
                    {
                        prodFeautures.Text += "\n";
                    }
                }
            }
            else
            {
                prodFeautures.IsVisible = false;
            }

            // The zero test is an exact string compare, so "0" or "0,00" takes the coloured
            // branch.
            if (!String.IsNullOrWhiteSpace(ProdToDisplay.prezzo_prenotazione) && ProdToDisplay.prezzo_prenotazione != "0.00")
            {
                prodPrice.Text = Prometheus.NumberFormat(ProdToDisplay.prezzo_prenotazione, true);
                prodPrice.TextColor = global::Prometheus.Core.Configs.MainColors[0];
            }
            else
            {
                if(!String.IsNullOrWhiteSpace(ProdToDisplay.prezzo_prenotazione))
                {
                    prodPrice.Text = Prometheus.NumberFormat(ProdToDisplay.prezzo_prenotazione, true);
                }
                else
                {
                    // A missing price is shown as a formatted zero.
                    prodPrice.Text = Prometheus.NumberFormat("0", true);
                }
                prodPrice.TextColor = Color.Silver;
            }

            // This check runs after the price colour is set, so a cancelled product is silver even
            // when it has a price.
            if(ProdToDisplay.stato == "cancellata" )
            {
                prodPrice.TextColor = Color.Silver;
            }

            delButton.Prodotto = ProdToDisplay;
            // The delete button is shown and enabled together, so it can't be visible but inert.
            delButton.IsVisible = ProdToDisplay.DeleteButtonVisible;
            delButton.IsEnabled = ProdToDisplay.DeleteButtonVisible;

            quantityLbl.Text = ProdToDisplay.QuantitaString;
            quantityLbl.IsVisible = ProdToDisplay.QuantitaVisible;

            statoLbl.Text = ProdToDisplay.StatoString;
            // ColorStatoString must be a hex colour string for FromHex.
            statoLbl.TextColor = Color.FromHex(ProdToDisplay.ColorStatoString);
            statoImg.Source = ProdToDisplay.ImageSourceMini;
            CurrentProduct = ProdToDisplay;
        }

        /// <summary>
        /// DelProd is a property, not an event, so assigning it replaces any earlier handler.
        /// </summary>
        public EventHandler DelProd { get; set; }

        private void DelClicked(object sender, EventArgs e)
        {
            // The event args are passed as null, so handlers must not read them.
            if (DelProd != null)
                DelProd(this, null);
        }
    }
}
