/*
 * Asks for a quantity of a product and checks it against an optional maximum. GetThemedPopup
 * builds a save and a cancel button and the FirstTheme quantity popup, and stores that popup in
 * PopUpReturned. The save handler reads the typed text from that popup, requires a positive
 * integer and passes it to CheckQta. CheckQta stores the accepted quantity as text in
 * PopUpReturned.UUID and closes the popup through OnDismiss, so the caller reads the value from
 * UUID.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Popups
{
    public class QtaPopUp : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }

        public int Priority { get; set; }

        public string Immagine { get; set; }
        /// <summary>
        /// -1 means no upper limit; any other value is the largest accepted quantity.
        /// </summary>
        public int MaxQuantita { get; set; }
        /// <summary>
        /// Label for the quantity, used both by the themed popup and in the "Specifica" alert text.
        /// </summary>
        public string DicQuantita { get; set; }
        public int Sconto { get; set; }
        
        public QtaPopUp(string quantita, int max, string image)
        {
            this.DicQuantita = quantita;
            this.MaxQuantita = max;
            this.Immagine = image;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<Xamarin.Forms.Button>();

            var btnok = new Xamarin.Forms.Button();
            btnok.Text = "Salva";
            btnok.BackgroundColor = Xamarin.Forms.Color.FromHex("#32a852");
            btnok.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btnok.Clicked += delegate (object sender, EventArgs e)
            {
                var quantita = ((FirstTheme.Popups.QtaPopUp)this.PopUpReturned).Quantita;
                int qta;
                // Text such as "abc", "2.5" or an empty string fails to parse and gets the same
                // alert as zero or a negative number.
                bool isParsable = Int32.TryParse(quantita, out qta);
                if (isParsable)
                {
                    if (qta > 0)
                    {
                        CheckQta(quantita);
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), "Specifica " + DicQuantita, "OK", AlertKind.Error);
                    }
                }
                else
                {
                    Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), "Specifica " + DicQuantita, "OK", AlertKind.Error);
                }
            };
            list.Add(btnok);

            var btncancel = new Xamarin.Forms.Button();
            btncancel.Text = "Annulla";
            btncancel.BackgroundColor = Xamarin.Forms.Color.FromHex("#c4241b");
            btncancel.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btncancel.Clicked += delegate (object sender, EventArgs e)
            {
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
            };
            list.Add(btncancel);

            PopUpReturned = new FirstTheme.Popups.QtaPopUp(list, DicQuantita, this.Immagine);
                    
            
            return PopUpReturned;
        }

        public  void CheckQta(string quantita)
        {
            // The click handler has already parsed this text, so int.Parse cannot fail on that
            // path. With MaxQuantita 5, "3" is accepted and "7" gets the availability alert; with
            // -1 any positive value passes.
            if(this.MaxQuantita == -1 || int.Parse(quantita) <= this.MaxQuantita)
            {
                this.PopUpReturned.UUID = quantita;
                if (this.PopUpReturned.OnDismiss != null)
                {
                    this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
                else
                {
                    Prometheus.DisplayUnknownError();
                }
            }
            else
            {
                Prometheus.DisplayAlert("Attenzione", "Hai raggiunto l'attuale massima disponibilità per questo prodotto", "Chiudi", AlertKind.Error);
            }
        }

    }
}
