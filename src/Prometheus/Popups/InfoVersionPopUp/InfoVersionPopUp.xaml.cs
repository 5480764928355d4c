/*
 * Shows a list of InfoPopup entries in Carousel, one item each, and colours BackButton from the
 * configured palette. Its click handler raises OnDismiss, and closing is left to the handler's
 * owner.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;


namespace Prometheus.Popups.InfoVersionPopUp
{
    public partial class InfoVersionPopUp : ContentPage, IPopup
    {
        public InfoVersionPopUp( List<InfoPopup> infoPopups)
        {
            InitializeComponent();
            Carousel.ItemsSource = infoPopups;
            BackButton.MainColor = Configs.TextColors[0];
            BackButton.BackgroundColor = Configs.MainColors[0];
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            // The event args are null, so handlers must not read them.
            OnDismiss?.Invoke(this, null);
        }

        
        #region Public properties

        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; }

        public bool SkipPopUpShowingRestrictions { get; set; }
        #endregion
    }
}
