/*
 * A popup listing Sede items. The caller fills VenuesSource and subscribes to OnResult and
 * OnDismiss. A tapped venue is returned before the popup asks to be dismissed. The close button
 * raises only OnDismiss, so a dismissal without a prior OnResult carries no venue.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// Lists the venues; the tapped one is returned through OnResult and the popup closes.
    /// </summary>
    public partial class VenueSelectPopup : ContentPage, IPopupForResult<Sede>
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        View IPopup.Content => Content;
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; } = "";
        public bool SkipPopUpShowingRestrictions { get; set; }
        public EventHandler<OnPopupResultEventArgs<Sede>> OnResult { get; set; }

        /// <summary>
        /// The getter casts ItemsSource back, so it works only if the source was set as an
        /// IList&lt;Sede&gt;.
        /// </summary>
        public IList<Sede> VenuesSource
        {
            get { return (IList<Sede>)listView.ItemsSource; }
            set { listView.ItemsSource = value; }
        }

        public VenueSelectPopup(string title)
        {
            InitializeComponent();
            Title = title;
            titolo.Text = title;
            CloseButton.Text = Valsaria.Resources.Strings.Get("Close");
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            OnResult?.Invoke(this, new OnPopupResultEventArgs<Sede> { Result = (Sede)e.SelectedItem });
            // OnResult fires before OnDismiss, so the handler sees the choice while the popup is
            // still shown.
            OnDismiss?.Invoke(this, EventArgs.Empty);
        }

        void Handle_CloseClicked(object sender, EventArgs e)
        {
            OnDismiss?.Invoke(this, EventArgs.Empty);
        }
    }
}
