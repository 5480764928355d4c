/*
 * Password prompt popup whose buttons only invoke delegate properties: Confirm passes the typed
 * password to OnResult, and Cancel invokes OnDismiss with empty event args. All texts come from
 * the localized string tables, and the content background is transparent.
 */
using System;
using Prometheus.FirstTheme.Resources;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.User.Popups
{
    public partial class CheckPasswordPopup : FormPopup, IPopupForResult<string>, IPopup
    {
        public System.EventHandler OnDismiss { get; set; }
        public System.EventHandler<OnPopupResultEventArgs<string>> OnResult { get; set; }
        public bool isBlocking { get; set; }
        public string UUID { get; set; } = "";

        public CheckPasswordPopup()
        {
            InitializeComponent();

            Content.BackgroundColor = Xamarin.Forms.Color.Transparent;

            Title.Text = Strings.Get("InsertPassword");
            DescriptionLabel.Text = Strings.Get("WhyAskingPassword");
            PasswordField.Title = Strings.Get("PasswordFieldLabel");
            SubmitButton.Text = Valsaria.Resources.Strings.Get("Confirm");
            SubmitButton.Clicked += (sender, args) =>
            {
                // Without a subscriber, pressing Confirm does nothing.
                if (OnResult != null)
                {
                    OnResult(this, new OnPopupResultEventArgs<string> { Result = PasswordField.Value });
                }
            };
            CancelButton.Text = Valsaria.Resources.Strings.Get("Cancel");
            CancelButton.Clicked += (sender, args) =>
            {
                // Without a subscriber, pressing Cancel does nothing.
                if (OnDismiss != null)
                {
                    OnDismiss(this, new EventArgs());
                }
            };

        }

        public bool SkipPopUpShowingRestrictions { get; set; }

        /// <summary>
        /// Explicit IPopup.Content implementation that hands out the base popup's content view.
        /// </summary>
        Xamarin.Forms.View IPopup.Content
        {
            get { return base.Content; }
        }
    }
}
