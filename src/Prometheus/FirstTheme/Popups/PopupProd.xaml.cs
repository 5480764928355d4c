/*
 * Builds a product popup from a title, text, an optional image URL and a list of buttons the
 * caller supplies. The constructor copies the arguments into properties, loads the image and fills
 * the labels. It then adds each button with a fixed height and a color taken in turn from the
 * configured palette. MyBorderedButton is a round button that carries ids, venue data, a URL and
 * an action, none of which are read in this file.
 */
using Xamarin.Forms;
using Valsaria;
using Valsaria.UI.Pages;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core;

namespace Prometheus.FirstTheme.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupProd : ContentPage, IPopup
    {
        public int Priority { get; set; }
        View IPopup.Content => Content;
        public bool isBlocking { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public IList<MyBorderedButton> Buttons { get; set; }
        public string UUID { get; set; } = "";




        public PopupProd(int Priority, string Title, string Text, string ImageUrl, IList<MyBorderedButton> Buttons)
        {


            InitializeComponent();

            Content.BackgroundColor = Color.Transparent;
            this.Priority = Priority;
            this.Title = Title;
            this.Text = Text;
            this.ImageUrl = ImageUrl;
            // A null list becomes empty, so the loop below adds no buttons.
            this.Buttons = Buttons ?? new List<MyBorderedButton>();


            // A null or malformed URL makes the Uri constructor throw, and the empty catch leaves
            // the image with no source.
            try
            {
                image.Source = ImageSource.FromUri(new Uri(this.ImageUrl));
            }

            catch { }
            titolo.Text = this.Title;

            testo.Text = this.Text;

            for (int a = 0; a < this.Buttons.Count; a++)
            {
                this.Buttons[a].HeightRequest = 40;
                // Colors wrap every four buttons: the fifth button (a = 4) gets MainColors[0]
                // again.
                this.Buttons[a].MainColor = Configs.MainColors[a % 4];
                this.buttonView.Children.Add(this.Buttons[a]);
            }
        }

        public EventHandler OnDismiss { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
    }

    public class MyBorderedButton : Valsaria.UI.Widgets.RoundButton
    {
        /// <summary>
        /// Ids default to "0" and the venue fields to empty strings, so none of them start as null.
        /// </summary>
        public string IdProd { get; set; } = "0";
        public string IdCart { get; set; } = "0";
        public string IdCategory { get; set; } = "0";
        public string BeaconUnivoqueUUID { get; set; } = "";
        public string VenueIndex { get; set; } = "";
        public string VenueName { get; set; } = "";
        public string Url { get; set; }
        public System.Action SpecialAction { get; set; }
    }


}
