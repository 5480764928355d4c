/*
 * Shows a list of images in a carousel, starting at a given index. The page does not close itself;
 * the close button only raises OnDismiss for whoever presented it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Image = Prometheus.Core.Entities.Image;

namespace Prometheus.FirstTheme.Media
{
    /// <summary>
    /// Full-screen images, swiped one at a time; the close button raises OnDismiss.
    /// </summary>
    public partial class GalleryModalPage : ContentPage, IModalPage
    {
        public event EventHandler OnDismiss;

        public int Position
        {
            get { return carouselView.Position; }
            set { carouselView.Position = value; }
        }

        public GalleryModalPage(IList<Image> images, int position)
        {
            InitializeComponent();
            carouselView.ItemsSource = images;
            // Position is set after ItemsSource, so the index refers to the images just loaded.
            Position = position;
        }

        void Handle_CloseClicked(object sender, EventArgs e)
        {
            OnDismiss?.Invoke(this, e);
        }
    }
}
