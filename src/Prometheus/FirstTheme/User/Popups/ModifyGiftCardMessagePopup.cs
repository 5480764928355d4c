/*
 * Popup page that lets the user rewrite the note of a gift-card movement and saves it with one
 * server call. The constructor builds the layout from the given Movimento and fills the editor
 * with its current note. Save posts the edited text, and the HttpHelper callbacks then either
 * dismiss the popup or leave it open with an error shown.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Popups
{
    /// <summary>
    /// Edits the message of a gift card nobody has redeemed yet. It dismisses with EventArgs only
    /// after the server has saved the new message, and with null on cancel.
    /// </summary>
    public class ModifyGiftCardMessagePopup : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; } = "";
        public bool SkipPopUpShowingRestrictions { get; set; }
        View IPopup.Content => Content;

        /// <summary>
        /// Only read here: it supplies the id sent to the server, the gift code in the title label
        /// and the starting text of the editor.
        /// </summary>
        readonly Movimento _mov;
        readonly Editor _messageEditor;

        public ModifyGiftCardMessagePopup(Movimento mov)
        {
            _mov = mov;
            _messageEditor = new Editor { Text = mov.note, HeightRequest = 100 };

            var saveButton = new RoundButton { Text = Valsaria.Resources.Strings.Get("Save"), MainColor = Configs.MainColors[0], HeightRequest = 40 };
            saveButton.Clicked += (sender, e) => Save();
            var cancelButton = new RoundButton { Text = Valsaria.Resources.Strings.Get("Cancel"), MainColor = Configs.MainColors[1], HeightRequest = 40 };
            // Cancel passes null as the event args. A listener uses this to tell a cancel apart
            // from a successful save, which passes a new EventArgs.
            cancelButton.Clicked += (sender, e) => OnDismiss?.Invoke(this, null);

            Content = new StackLayout
            {
                Padding = 15,
                Spacing = 10,
                BackgroundColor = Color.White,
                Children =
                {
                    new Label { Text = mov.gift_code, FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center },
                    new Label { Text = Strings.Get("messaggio_") },
                    _messageEditor,
                    saveButton,
                    cancelButton
                }
            };
        }

        void Save()
        {
            // The loading flag is raised before the request and cleared in both the result handler
            // and the error handler, so every outcome releases it.
            Prometheus.AppIsLoading = true;
            var helper = new HttpHelper();
            helper.Post<HttpResponse>("api_user_credit_transfer.php",
                new Dictionary<string, string> { { "action", "modify_message" } },
                new Dictionary<string, string> { { "id", _mov.id }, { "note", _messageEditor.Text } });
            helper.OnResult += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;
                // Only a Success of 1 closes the popup. Any other value shows the server's Error
                // text and keeps the editor open with the typed message, so the user can try
                // again.
                if (response.Success == 1)
                    OnDismiss?.Invoke(this, new EventArgs());
                else
                    Prometheus.DisplayError(response.Error);
            };
            helper.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
