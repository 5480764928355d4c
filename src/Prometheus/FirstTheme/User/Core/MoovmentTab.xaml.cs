/*
 * Shows a course subscriber's movements in a list view, or a placeholder label when there are
 * none, and lets the user share coupon movements. The constructor stores the subscriber, sets the
 * row template selector, then calls Refresh, which swaps Content between listView and a
 * StackLayout built on demand. Tapping a coupon row calls the static ShareMoovment. That method
 * builds a message from localized strings, the current user and the club name, adds a coupon URL,
 * and passes both to ShareService.ShareText.
 */
using System;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Services;
using Prometheus.FirstTheme.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class MoovmentTab : ContentView
    {
        /// <summary>
        /// Refresh reads this; after assigning a new value, call Refresh again to update the view.
        /// </summary>
        public IscrittoCorso Iscritto { get; set; }

        public MoovmentTab(IscrittoCorso userData)
        {
            InitializeComponent();

            Iscritto = userData;

            listView.ItemTemplate = new MoovmentDataTemplateSelector();

            Refresh();
        }

        public void Refresh()
        {
            // A null subscriber leaves Content unchanged.
            if (Iscritto == null)
                return;

            if (Iscritto.movimenti != null && Iscritto.movimenti.Count > 0)
            {
                // Content is reassigned because an earlier Refresh may have replaced listView with
                // the placeholder, for example when a list that was empty later gains items.
                Content = listView;

                listView.ItemsSource = Iscritto.movimenti;
            }
            else
                SetCourtesyLabel();
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem != null && listView.SelectedItem is Movimento)
            {
                var moov = (Movimento)listView.SelectedItem;

                if (moov.IsCoupon)
                    ShareMoovment(moov);
            }

            // Clearing the selection after every change lets the same row be tapped again; the
            // null check above stops the resulting re-entry from doing anything else.
            listView.SelectedItem = null;
        }

        void SetCourtesyLabel()
        {
            var stackLayout = new StackLayout()
            {
                Padding = new Thickness(20),

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                BackgroundColor = Color.White
            };

            // On platforms other than iOS and Android, FontFamily is null and the default font is
            // used.
            Label nothingLabel = new Label()
            {
                Text = "Nessun movimento presente...",

                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                TextColor = Color.Silver,
                FontAttributes = FontAttributes.Italic,
                FontSize = 20,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Italic" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Italic.ttf#Poppins-Italic" : null)
            };

            stackLayout.Children.Add(nothingLabel);

            Content = stackLayout;
        }

        /// <summary>
        /// The method is static and re-checks IsCoupon, so it runs without an instance and ignores
        /// non-coupon movements.
        /// </summary>
        public static void ShareMoovment(Movimento mov)
        {
            if (mov != null && mov.IsCoupon)
            {
                string clubName = Configs.CurrentActivityName;

                global::Prometheus.Core.Entities.User user = Configs.GetCurrentUser();

                // If both names are null, the result is " ", which is whitespace, so the email
                // fallback below applies.
                string userDisplayName = user.nome + " " + user.cognome;
                string userName = user.nome;

                if (string.IsNullOrWhiteSpace(userDisplayName))
                    userDisplayName = user.email;

                if (string.IsNullOrWhiteSpace(userName))
                    userName = user.email;

                // Minus signs are stripped from variazione before formatting, so "-10" is shown as
                // 10; a null variazione or a null user would throw here.
                string shareMessage = userDisplayName + " " + Strings.Get("msg_gift_1") + " " + Prometheus.NumberFormat (mov.variazione.Replace("-", ""), true) + " " + Strings.Get("msg_gift_2") + " '" + clubName + "' \n\n" + userName + " " + Strings.Get("msg_gift_3") + "\n" + mov.note + "\n\n" + Strings.Get("msg_gift_4") + " '" + clubName + "' " + Strings.Get("msg_gift_5");

                // For one whitelabel and app id pair, the closing text is replaced with a fixed
                // sentence.
                if(Configs.Whitelabel == "GARDARO" && Configs.CurrentAppId == "2399")
                {
                    shareMessage = userDisplayName + " " + Strings.Get("msg_gift_1") + " " + Prometheus.NumberFormat(mov.variazione.Replace("-", ""), true) + " " + Strings.Get("msg_gift_2") + " '" + clubName + "' \n\n" + userName + " " + Strings.Get("msg_gift_3") + "\n" + mov.note + "\n\n" + Strings.Get("msg_gift_4") + " '" + clubName + "' attraverso questo link e ottieni i tuopi crediti!\n\n(Attenzione, link valido solo da dispositivi mobile iOS o Android)";
                }

                var url = "";

                // Demo retailers build the link on OriginalBaseUrl instead of BaseUrl.
                if (Configs.IsRetailer && Configs.IsDemo)
                {
                    url = Configs.OriginalBaseUrl + "/coupon/" + mov.gift_code;
                }
                else
                {
                    url = Configs.BaseUrl + "/coupon/" + mov.gift_code;
                }

                // A non-empty friend code is appended as an extra path segment, giving
                // base/coupon/{gift_code}/{codice_amico}.
                if (Configs.GetCurrentUser() != null && !string.IsNullOrWhiteSpace(Configs.GetCurrentUser().codice_amico))
                    url = url + "/" + Configs.GetCurrentUser().codice_amico;

                ShareService.ShareText(clubName, shareMessage, url);
            }
        }
    }
}
