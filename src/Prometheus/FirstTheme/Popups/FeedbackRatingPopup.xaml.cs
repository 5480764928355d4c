/*
 * Shows a popup where the user rates a service from 1 to 3 stars and can add a comment, which is
 * read and written through Comment. The constructor loads the XAML and calls SetUpGrid, which
 * fills starGrid with three indexed star buttons and draws their starting images through
 * SetInitialImage. After that it sets the text and appends the caller's buttons, tinted by cycling
 * through the configured colors. Each star click goes to StarBtn_Clicked, which stores the new
 * Rating and redraws every star. The chosen value is read from Rating, which stays 0 until a star
 * is clicked.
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
    public partial class FeedbackRatingPopup : ContentPage, IPopup
    {
        public System.EventHandler OnDismiss { get; set; }
        View IPopup.Content => base.Content;
        public bool SkipPopUpShowingRestrictions { get; set; }
        public int Priority { get; set; }
        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";
        public int Rating { get; set; }

        public string Comment
        {
            get => CommentEntry.Text;
            set => CommentEntry.Text = value;
        }

        public string Username { get; set; }
        public string IdUsername { get; set; }

        public bool isBlocking { get; set; }

        public IList<MyBorderedButton> Buttons { get; set; }

        public FeedbackRatingPopup(IList<MyBorderedButton> buttons, string username)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }

            this.Content.BackgroundColor = Color.Transparent;

            // SetUpGrid depends on starGrid from the loaded XAML. It runs before the buttons are
            // added and ends by drawing the initial star images.
            SetUpGrid();

            this.Buttons = buttons ?? new List<MyBorderedButton>();

            Titolo = "Esprimi il tuo parere";
            testo.Text = "Dai un Voto da 1 a 3 stelline al servizio ricevuto da " + username;

            titolo.Text = Titolo;

            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].HeightRequest = 40;
                // Colors cycle by index modulo 4, so a fifth button reuses the first color.
                Buttons[i].MainColor = Configs.MainColors[i % 4];
                buttonView.Children.Add(Buttons[i]);
            }
        }

        /// <summary>
        /// Lays the stars out as one row of three auto-sized columns with no spacing. Each star is
        /// wrapped in its own padded horizontal StackLayout.
        /// </summary>
        public void SetUpGrid()
        {
            Color mainColor;
            // When no configured colors exist, a fixed hex color is used to tint the stars.
            if (Configs.MainColors != null)
                mainColor = Configs.MainColors[0];
            else
                mainColor = Color.FromHex("#F73F6C");

            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;

            for (int n = 0; n < 3; ++n)
                starGrid.ColumnDefinitions.Add(columnDefinition);

            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            starGrid.RowDefinitions.Add(rowDefinition);

            starGrid.ColumnSpacing = 0;

            // Star n carries its zero-based Index n (0 to 2) and sits in column n. The click
            // handler derives the rating from that index.
            for (int n = 0; n < 3; ++n)
            {
                StackLayout stackLayout = new StackLayout();
                stackLayout.Padding = new Thickness(3);
                stackLayout.Spacing = 0;
                stackLayout.Orientation = StackOrientation.Horizontal;

                Valsaria.UI.Widgets.ColoredImageButtonWithIndex has_slider = new Valsaria.UI.Widgets.ColoredImageButtonWithIndex(mainColor);
                has_slider.Index = n;
                has_slider.HeightRequest = 30;
                has_slider.WidthRequest = 30;
                has_slider.Clicked += StarBtn_Clicked;
                stackLayout.Children.Add(has_slider);
                starGrid.Children.Add(stackLayout, n, 0);
            }
            // Draws the starting state at reduced opacity; with Rating still 0, every star shows
            // as empty.
            SetInitialImage();
        }

        /// <summary>
        /// Converts the clicked star's index to a rating and redraws all stars at full opacity. The
        /// loops cast each grid child to StackLayout and each inner child to the star widget, so
        /// they assume starGrid holds only what SetUpGrid added.
        /// </summary>
        private void StarBtn_Clicked(object sender, EventArgs e)
        {
            int numClicked = ((Valsaria.UI.Widgets.ColoredImageButtonWithIndex)sender).Index;
            // The index is zero-based, so the rating is index + 1. For example, clicking the third
            // star (Index 2) sets Rating to 3.
            Rating = numClicked + 1;

            foreach (StackLayout star in starGrid.Children)
            {
                foreach (Valsaria.UI.Widgets.ColoredImageButtonWithIndex has_slider in star.Children)
                {
                    has_slider.Opacity = 1;
                    // Stars up to and including the clicked one are filled and the rest are
                    // emptied. For example, clicking Index 1 fills stars 0 and 1 and empties star
                    // 2.
                    if (has_slider.Index <= numClicked)
                        has_slider.Image = "star.png";
                    else
                        has_slider.Image = "starEmpty.png";
                }
            }
        }

        /// <summary>
        /// Uses the same fill rule as the click handler, but compares against Rating − 1 and dims
        /// the stars to 0.6 opacity.
        /// </summary>
        public void SetInitialImage()
        {
            foreach (StackLayout star in starGrid.Children)
            {
                foreach (Valsaria.UI.Widgets.ColoredImageButtonWithIndex has_slider in star.Children)
                {
                    has_slider.Opacity = 0.6;
                    // With Rating at 0, the bound is −1, so no index matches and every star is
                    // empty. With Rating at 2, stars 0 and 1 are filled.
                    if (has_slider.Index <= (Rating - 1))
                        has_slider.Image = "star.png";
                    else
                        has_slider.Image = "starEmpty.png";
                }
            }
        }
    }
}
