/*
 * Shows a titled text popup with an optional image and buttons the caller supplies. The
 * constructor stores its arguments and fills the labels. It hides the image area when the URL is
 * null or empty, or when setting the source throws. Finally it adds the buttons, each with a fixed
 * height and a color taken in turn from the palette.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria;
using System;
using System.Collections.Generic;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Prometheus.Core;

namespace Prometheus.FirstTheme.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextPopup : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public string Text { get; set; }
        public string Titolo { get; set; } = "";
        public bool isBlocking { get; set; }
        public string ImageUrl { get; set; }
        View IPopup.Content => Content;
        public string UUID { get; set; } = "";
        public IList<MyBorderedButton> Buttons { get; set; }

        public TextPopup(int Priority, string Title, string Text, string ImageUrl, IList<MyBorderedButton> Buttons)
        {
            InitializeComponent();

            this.Priority = Priority;

            // Sets the Title inherited from the page; the Titolo property keeps its empty default.
            this.Title = Title;

            this.Text = Text;
            this.ImageUrl = ImageUrl;
            this.Buttons = Buttons ?? new List<MyBorderedButton>();

            titolo.Text = Title;
            testo.Text = Text;

            try
            {
                // A missing URL hides the whole image area instead of leaving a blank image.
                if (ImageUrl == null || ImageUrl == "")
                {
                    imageStack.IsVisible = false;
                }
                else
                {
                    // Uses ImageSource's implicit conversion from string.
                    image.Source = ImageUrl;
                }
            }

            catch
            {
                imageStack.IsVisible = false;
            }

            for (int a = 0; a < this.Buttons.Count; a++)
            {
                this.Buttons[a].HeightRequest = 40;
                // Colors wrap every four buttons, the same way as in PopupProd.
                this.Buttons[a].MainColor = Configs.MainColors[a % 4];
                this.buttonView.Children.Add(this.Buttons[a]);
            }
        }

        public EventHandler OnDismiss { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
    }
}
