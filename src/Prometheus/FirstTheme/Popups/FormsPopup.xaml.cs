/*
 * Lists saved forms in a popup, one row per dictionary entry, with a delete icon beside a tappable
 * name. Both kinds of tap report the user's choice the same way: they set UUID and then raise
 * OnDismiss. The handler tells the two apart by the format of UUID. A delete sets it to the bare
 * key after the user confirms, and opening a form sets it to "form-" plus the form's name. The
 * caller's buttons are appended below the list.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
    public partial class FormsPopup : ContentPage, IPopup
    {
        public System.EventHandler OnDismiss { get; set; }
        View IPopup.Content => base.Content;
        public bool SkipPopUpShowingRestrictions { get; set; }
        public int Priority { get; set; }

        public bool isBlocking { get; set; }

        public IList<Button> Buttons { get; set; }

        public Dictionary<int, string> ElencoForms { get; set; }

        public string UUID { get; set; } = "";
        public System.EventHandler OnSelect { get; set; }

        public FormsPopup(IList<Button> buttons, Dictionary<int, string> elenco_form)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }

            this.Content.BackgroundColor = Color.Transparent;
            this.Buttons = buttons ?? new List<Button>();
            // The dictionary is stored as given and enumerated below, so rows follow the
            // dictionary's enumeration order. Each key is an int and each value is the text shown
            // for that form.
            this.ElencoForms = elenco_form;

            var formsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                ColumnSpacing = 10,
                Padding = new Thickness(2)
            };

            // Column 0 (weight 1) holds the delete icon and column 1 (weight 12) the name, so the
            // name gets 12/13 of the width left after spacing.
            formsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            formsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(12, GridUnitType.Star) });

            // counter is the row index. It is incremented only when the label is placed, so the
            // icon and the label of one entry share a row.
            int counter = 0;
            foreach (var item in ElencoForms)
            {
                Image delete_image = new Image()
                {
                    HeightRequest = 10,
                    WidthRequest = 10,
                    Source = "alertError.png",
                    Aspect = Aspect.AspectFit
                };
                var deleteTap = new TapGestureRecognizer();

                // The handler awaits a confirmation dialog. Only on confirm does it set UUID to
                // the key as decimal text (key 42 becomes "42") and raise OnDismiss. Cancelling
                // leaves UUID unchanged and raises nothing.
                deleteTap.Tapped += (async (object sender, EventArgs args) =>
                {
                    bool ok = await Prometheus.DisplayAlert("Confermi", "Vuoi eliminare il record?",
                        Strings.Get("Confirm"), Strings.Get("Close"));

                    if (ok)
                    {
                        // Since C# 5, the foreach variable is fresh on each iteration, so each
                        // lambda uses its own entry's key and value.
                        UUID = item.Key.ToString();
                        OnDismiss?.Invoke(this, new EventArgs());
                    }
                });

                deleteTap.NumberOfTapsRequired = 1;
                delete_image.GestureRecognizers.Add(deleteTap);
                formsGrid.Children.Add(delete_image, 0, counter);

                Label button = new Label
                {
                    FontSize = 14,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" :
                        Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                    Text = item.Value,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = 5,
                    TextColor = Color.FromHex("#333333")
                };
                var formTap = new TapGestureRecognizer();
                formTap.Tapped += (sender, args) =>
                {
                    // This uses the name, not the key: a form named X yields "form-X". The prefix
                    // separates an open request from a delete, which uses the plain key.
                    UUID = "form-" + item.Value;
                    OnDismiss?.Invoke(this, new EventArgs());
                };
                formTap.NumberOfTapsRequired = 1;
                button.GestureRecognizers.Add(formTap);

                formsGrid.Children.Add(button, 1, counter++);
            }

            // The grid is added to elencoStk before the buttons are appended to buttonView.
            elencoStk.Children.Add(formsGrid);

            for (int i = 0; i < Buttons.Count; i++)
            {
                // Each button is forced to a height of 40 and added in list order.
                Buttons[i].HeightRequest = 40;

                buttonView.Children.Add(Buttons[i]);
            }
        }
    }
}
