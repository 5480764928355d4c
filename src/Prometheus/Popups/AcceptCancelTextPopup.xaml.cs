/*
 * Shows a popup page with a title, a text, an optional image and one or two buttons. Each button
 * raises OnDismiss with an OrderSummaryPopup.PopupEventArgs whose flag says which choice was made.
 * The four-argument constructor adds a single themed RoundButton, and the five-argument one adds a
 * green accept button and a grey dismiss button, each only when its text is not blank. Nothing in
 * this class closes the page, so closing is left to whoever assigns OnDismiss. Priority,
 * isBlocking, UUID and SkipPopUpShowingRestrictions are only stored here, for the code that queues
 * and shows popups.
 */
using System;
using Prometheus.FirstTheme.Popups;
using Prometheus.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Rg.Plugins.Popup.Pages;

namespace Prometheus.Popups
{
    public partial class AcceptCancelTextPopup : PopupPage, IPopup
    {
        #region Properties
        public string Text { get; set; }
        public string AcceptText { get; set; }
        public string DismissText { get; set; }
        public string PopTitle { get; set; } = "";
        public string ImageUrl { get; set; }
        public bool Opened { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Single-button form: its only button is labelled with dismissText but still reports true,
        /// the same value the accept button reports in the other constructor.
        /// </summary>
        public AcceptCancelTextPopup(string Title, string Text, string dismissText, string ImageUrl)
        {
            InitializeComponent();

            this.Title = Title;
            this.Text = Text;
            this.ImageUrl = ImageUrl;
            this.DismissText = dismissText;

            titolo.Text = this.Title;
            testo.Text = this.Text;
            try
            {
                // A null or empty URL hides the whole image area. If assigning the source throws,
                // the catch hides the area too, so a bad URL never stops the popup from being
                // built.
                if (ImageUrl == null || ImageUrl == "")
                    imageStack.IsVisible = false;
                else
                    image.Source = ImageUrl;
            }
            catch { imageStack.IsVisible = false; }

            RoundButton okButton = new RoundButton() { MainColor = Configs.MainColors[0], Text = DismissText };
            okButton.Clicked += (sender, e) =>
            {
                // OnDismiss is read when the button is clicked, not when the handler is attached,
                // so a handler assigned after construction still receives the event. With no
                // handler set, the click does nothing.
                OnDismiss?.Invoke(this, new OrderSummaryPopup.PopupEventArgs(true));
            };
            buttonView.Children.Add(okButton);
        }

        public AcceptCancelTextPopup(string Title, string Text, string acceptText, string dismissText, string ImageUrl)
        {
            InitializeComponent();

            this.Title = Title;
            this.Text = Text;
            this.ImageUrl = ImageUrl;
            this.AcceptText = acceptText;
            this.DismissText = dismissText;

            titolo.Text = this.Title;
            testo.Text = this.Text;
            try
            {
                if (ImageUrl == null || ImageUrl == "")
                    imageStack.IsVisible = false;
                else
                    image.Source = ImageUrl;
            }
            catch { imageStack.IsVisible = false; }

            // An acceptText that is null, empty or only whitespace leaves out the accept button.
            // If dismissText is also blank, buttonView gets no buttons at all.
            if (!string.IsNullOrWhiteSpace(acceptText))
            {
                Button okButton = new Button()
                {
                    BackgroundColor = Color.FromHex("#035700"),
                    TextColor = Color.White,
                    Text = this.AcceptText,
                    CornerRadius = 8,
                    Margin = new Thickness(20, 0, 20, 0),
                    FontSize = 13
                };
                okButton.Clicked += (sender, e) =>
                {
                    OnDismiss?.Invoke(this, new OrderSummaryPopup.PopupEventArgs(true));
                };
                buttonView.Children.Add(okButton);
            }
            // The dismiss button is added after the accept button, so it appears after it in
            // buttonView and reports false instead of true.
            if (!string.IsNullOrWhiteSpace(dismissText))
            {
                Button noButton = new Button()
                {
                    BackgroundColor = Color.FromHex("#595959"),
                    TextColor = Color.White,
                    Text = this.DismissText,
                    CornerRadius = 8,
                    Margin = new Thickness(20, 0, 20, 0),
                    FontSize = 13
                };
                noButton.Clicked += (sender, e) =>
                {
                    OnDismiss?.Invoke(this, new OrderSummaryPopup.PopupEventArgs(false));
                };
                buttonView.Children.Add(noButton);
            }
        }
        #endregion

        #region Methods
        public EventHandler OnDismiss { get; set; }
        public int Priority { get; set; }
        public bool isBlocking { get; set; }

        public string UUID { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
        #endregion
    }
}
