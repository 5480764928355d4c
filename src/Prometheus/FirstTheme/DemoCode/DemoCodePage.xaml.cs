/*
 * Entry page for demo codes: the user types a code and taps go or reset, and the toolbar sheet
 * asks for a new demo or the demo list. The page itself only raises events. The subscriber reads
 * DemoCode and does the work, including loading templates each time the page appears.
 */
using System;
using Prometheus.Core.EventsArgs;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.DemoCode
{
    /// <summary>
    /// Demo code entry. The toolbar sheet offers a new demo (index 1) and the demo list (index 2);
    /// the templates a new demo needs are requested when the page is built.
    /// </summary>
    public partial class DemoCodePage : LoadingPage
    {
        /// <summary>
        /// Handlers attach to GoButton itself, so the sender that subscribers see is the button.
        /// </summary>
        public event EventHandler GoClicked
        {
            add { GoButton.Clicked += value; }
            remove { GoButton.Clicked -= value; }
        }

        public event EventHandler ResetClicked
        {
            add { ResetButton.Clicked += value; }
            remove { ResetButton.Clicked -= value; }
        }

        public event EventHandler LoadTemplates;
        public event EventHandler ActionSheetSelected;

        public string DemoCode
        {
            get { return CodeEntry.Text; }
            set { CodeEntry.Text = value; }
        }

        public DemoCodePage()
        {
            InitializeComponent();
            Title = global::Prometheus.Resources.Strings.Get("DemoCode");
            WelcomeLabel.Text = Strings.Get("DemoWelcomeText");
            CodeEntry.Placeholder = global::Prometheus.Resources.Strings.Get("DemoCode");
            GoButton.Text = Strings.Get("GoText");
            ResetButton.Text = Valsaria.Resources.Strings.Get("Cancel");
            GoButton.MainColor = ResetButton.MainColor = Configs.MainColors[0];
            ResetButton.IsVisible = Configs.IsDemo;

            // The sheet's choices are told apart by their localized texts. They are sent on as
            // DemoPageEventArgs, with 1 for a new demo and 2 for the list. Closing the sheet
            // raises nothing.
            ToolbarItems.Add(new ToolbarItem("...", null, async () =>
            {
                var newDemo = Strings.Get("NewDemo");
                var showDemos = Strings.Get("ShowDemos");
                var action = await DisplayActionSheet(null, Valsaria.Resources.Strings.Get("Close"), null, newDemo, showDemos);
                if (action == newDemo)
                    ActionSheetSelected?.Invoke(this, new DemoPageEventArgs(1));
                else if (action == showDemos)
                    ActionSheetSelected?.Invoke(this, new DemoPageEventArgs(2));
            }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is raised on every appearance, not just the first, so coming back to the page
            // requests the templates again.
            LoadTemplates?.Invoke(this, EventArgs.Empty);
        }
    }
}
