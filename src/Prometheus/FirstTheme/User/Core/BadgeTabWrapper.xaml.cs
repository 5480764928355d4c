/*
 * Builds the badge-movements section for one enrolled user. The header shows the card number, and
 * each entry in movimenti_badge becomes a BadgeMovView followed by a separator, added to
 * MovContainer in list order. When the list is null or empty, the container is hidden instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Entities;
using Valsaria.Utils;



namespace Prometheus.FirstTheme.User.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BadgeTabWrapper : ContentView
    {
        public IscrittoCorso Iscritto { get; set; }
        public EventHandler MoovmentTabClicked { get; set; }
        private NewAccountDetailPage _parentPage { get; set; }

        public string GiftCode { get; set; }
        public string AmmountTransferred { get; set; }
        public string TransferMessage { get; set; }

        public BadgeTabWrapper(IscrittoCorso userData, NewAccountDetailPage parentPage)
        {
            InitializeComponent();
            Iscritto = userData;
            this._parentPage = parentPage;
            Lbl3.Text = "MOVIMENTI BADGE N. " + userData.card_number;

            // Cleared before filling so only this user's movements appear, whatever the XAML
            // declared.
            MovContainer.Children.Clear();

            if (userData.movimenti_badge != null && userData.movimenti_badge.Count > 0)
            {
                foreach (MovimentoBadge b in userData.movimenti_badge)
                {
                    var bmw = new BadgeMovView(b);
                    MovContainer.Children.Add(bmw);
                    // A 0.5-high gray StackLayout acts as a divider line; one follows every row,
                    // including the last.
                    var viewSeparator = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        HeightRequest = 0.5
                    };
                    MovContainer.Children.Add(viewSeparator);
                }
            }
            else
            {
                MovContainer.IsVisible = false;
            }

        }

    }
}
