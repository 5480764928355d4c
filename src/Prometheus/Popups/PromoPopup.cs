/*
 * Shows a promotional popup with a title, text and image, plus an open button and a close button.
 * GetThemedPopup builds both buttons, passes the display fields to the FirstTheme PromoPopup and
 * stores it in PopUpReturned. Url stays on this object and is used only by the open button.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Popups
{
    public class PromoPopup : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }

        public int Priority { get; set; }

        public string Titolo { get; set; }

        public string Testo { get; set; }
        public string Immagine { get; set; }

        /// <summary>
        /// Target opened by the open button; the themed popup never receives it.
        /// </summary>
        public string Url { get; set; }

        public PromoPopup(string titolo, string testo, string immagine, string url)
        {
            this.Titolo = titolo;
            this.Testo = testo;
            this.Immagine = immagine;
            this.Url = url;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<Xamarin.Forms.Button>();

            var btnok = new Xamarin.Forms.Button();
            btnok.Text = Valsaria.Resources.Strings.Get("Open");
            btnok.BackgroundColor = Xamarin.Forms.Color.FromHex("#32a852");
            btnok.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            // Closing comes before opening the link, so the popup is dismissed even when Url is
            // not a valid absolute URI and nothing is opened.
            btnok.Clicked += delegate (object sender, EventArgs e)
            {
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
                // new Uri throws on an empty or malformed Url, so TryCreate keeps that out of this click
                // handler.
                Uri uri;
                // UriKind.Absolute rejects relative values such as "/promo", so only full URIs
                // with a scheme are handed to the device.
                if (Uri.TryCreate(this.Url, UriKind.Absolute, out uri))
                {
                    Xamarin.Forms.Device.OpenUri(uri);
                }
                    
            };
            list.Add(btnok);

            var btncancel = new Xamarin.Forms.Button();
            btncancel.Text = Valsaria.Resources.Strings.Get("Close");
            btncancel.BackgroundColor = Xamarin.Forms.Color.FromHex("#c4241b");
            btncancel.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btncancel.Clicked += delegate (object sender, EventArgs e)
            {
                // With no subscriber to OnDismiss this click does nothing.
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
            };
            list.Add(btncancel);

            PopUpReturned = new FirstTheme.Popups.PromoPopup(list, Titolo, Testo, this.Immagine);
                    
            
            return PopUpReturned;
        }
    }
}
