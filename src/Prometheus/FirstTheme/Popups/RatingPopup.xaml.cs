/*
 * Lets the user pick a rating in half-star steps on five stars, beside a title, an image from the
 * activity's gallery and buttons the caller supplies. Each star is made of two half buttons, and
 * SetUpGrid numbers all ten halves from 0 to 9 in a one-row grid. SetInitialImage draws the stars
 * dimmed from the current Rating. Clicking a half sets Rating and redraws every half at full
 * opacity. The chosen value stays in Rating for the caller to read.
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
    public partial class RatingPopup : ContentPage, IPopup
    {
        public int Priority { get; set; }
        View IPopup.Content => Content;
        public double Rating { get; set; }
        public global::Prometheus.Core.Entities.Activity ReceivedActivity { get; set; }
        public bool isBlocking { get; set; }
        public IList<MyBorderedButton> Buttons { get; set; }
        public string Titolo { get; set; } = "";
        public string UUID { get; set; } = "";

        public RatingPopup(
            int Priority,
            IList<MyBorderedButton> buttons,
            global::Prometheus.Core.Entities.Activity ReceivedActivity,
            string Titolo
        )
        {


            InitializeComponent();

            Content.BackgroundColor = Color.Transparent;
            // Runs before any argument is stored, while Rating is still 0, so SetInitialImage
            // starts with every half empty.
            SetUpGrid();
            this.Priority = Priority;
            Buttons = buttons ?? new List<MyBorderedButton>();
            this.ReceivedActivity = ReceivedActivity;
            this.Titolo = Titolo;


            // A null activity, a null gallery or an empty gallery throws here, and the catch
            // leaves the image blank.
            try
            {
                image.Source = this.ReceivedActivity.Gallery[0].BigPreview;
            }

            catch { }

            titolo.Text = Titolo;

            for (int a = 0; a < Buttons.Count; a++)
            {
                Buttons[a].HeightRequest = 40;
                Buttons[a].MainColor = Configs.MainColors[a % 4];
                buttonView.Children.Add(Buttons[a]);
            }
        }

        public void SetUpGrid()
        {
            Color maincolor;

            // Uses the first palette color when a palette exists, and a fixed hex color otherwise.
            if (Configs.MainColors != null)
                maincolor = Configs.MainColors[0];
            else
                maincolor = Color.FromHex("#F73F6C");

            // The same ColumnDefinition instance is added five times, giving five columns of auto
            // width.
            ColumnDefinition colDef1 = new ColumnDefinition();
            colDef1.Width = GridLength.Auto;
            for (int i = 0; i < 5; i++)
                starGrid.ColumnDefinitions.Add(colDef1);

            RowDefinition rowDef1 = new RowDefinition();
            rowDef1.Height = GridLength.Auto;
            starGrid.RowDefinitions.Add(rowDef1);

            starGrid.ColumnSpacing = 0;

            for (int i = 0; i < 5; i++)
            {
                StackLayout sl = new StackLayout();
                sl.Padding = new Thickness(3);
                sl.Spacing = 0;
                sl.Orientation = StackOrientation.Horizontal;

                ColoredImageButtonWithIndex btn1 = new ColoredImageButtonWithIndex(maincolor);
                // Star i owns half 2i on the left and half 2i+1 on the right; for example, star 3
                // holds indices 6 and 7.
                btn1.Index = i * 2;
                btn1.HeightRequest = 30;
                btn1.WidthRequest = 15;
                btn1.Clicked += StarBtn_Clicked;

                ColoredImageButtonWithIndex btn2 = new ColoredImageButtonWithIndex(maincolor);
                btn2.Index = i * 2 + 1;
                btn2.HeightRequest = 30;
                btn2.WidthRequest = 15;
                btn2.Clicked += StarBtn_Clicked;

                sl.Children.Add(btn1);
                sl.Children.Add(btn2);
                starGrid.Children.Add(sl, i, 0);
            }
            SetInitialImage();
        }

        void StarBtn_Clicked(object sender, EventArgs e)
        {
            int index = (sender as ColoredImageButtonWithIndex).Index;
            // Converts the half index to a rating: index 0 gives 0.5, index 7 gives 4.0 and index
            // 9 gives 5.0.
            Rating = (index) / 2.0 + 0.5;

            // Every grid child is cast to StackLayout and each of its children to
            // ColoredImageButtonWithIndex, so any other kind of child would throw
            // InvalidCastException.
            foreach (StackLayout sl in starGrid.Children)
            {
                foreach (ColoredImageButtonWithIndex btn in sl.Children)
                {
                    // Full opacity marks that the user has made a choice, compared with the dimmed
                    // start state.
                    btn.Opacity = 1;
                    // Fills the halves up to and including the clicked one; even indices take
                    // left-half images and odd indices right-half images.
                    if (btn.Index <= index)
                    {
                        if (btn.Index % 2 == 0)
                            btn.Image = "starL.png";
                        else
                            btn.Image = "starR.png";
                    }
                    else
                    {
                        if (btn.Index % 2 == 0)
                            btn.Image = "starEmptyL.png";
                        else
                            btn.Image = "starEmptyR.png";
                    }
                }
            }
        }

        public void SetInitialImage()
        {
            foreach (StackLayout sl in starGrid.Children)
            {
                foreach (ColoredImageButtonWithIndex btn in sl.Children)
                {
                    // Dimmed until the first click.
                    btn.Opacity = 0.6;
                    // Fills halves whose index is at most Rating - 1: a Rating of 3 fills indices
                    // 0, 1 and 2, and the initial 0 fills none.
                    if (btn.Index <= Rating - 1)
                    {
                        if (btn.Index % 2 == 0)
                            btn.Image = "starL.png";
                        else
                            btn.Image = "starR.png";
                    }
                    else
                    {
                        if (btn.Index % 2 == 0)
                            btn.Image = "starEmptyL.png";
                        else
                            btn.Image = "starEmptyR.png";
                    }
                }
            }
        }

        public EventHandler OnDismiss { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
    }
}
