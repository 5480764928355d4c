/*
 * Shows the user's properties (immobili) as tappable cards and opens modal forms to add or edit
 * them. The constructor styles the "new" button and calls CaricaImmobili, which posts action
 * get_immobili to api_immobile.php. On a successful reply it stores the list and rebuilds
 * CustomFieldsView through BuildCustomFieldsView. ApriImmobile opens a NuovoImmobile page with a
 * null id and reloads the list when that modal closes or its Close item is pressed; tapping a card
 * opens the same page with that property's id. Each modal is wrapped in a styled navigation page,
 * opened through ControllerPage, then registered as the custom controller page, which the Close
 * item resets before closing.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.User;
using Prometheus.User;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.FirstTheme.User.Popups;
using Immobile = Prometheus.Core.Entities.Immobile;

namespace Prometheus.FirstTheme.User.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImmobiliDetailTab : ContentView
    {
        NewAccountDetailPage parentPage { get; set; }
        /// <summary>
        /// Last list received from the server; replaced only on a successful reply and read by
        /// BuildCustomFieldsView.
        /// </summary>
        public List<Immobile> immobili { get; set; }

        public ImmobiliDetailTab(NewAccountDetailPage page)
        {
            InitializeComponent();
            this.parentPage = page;
            ImmobileButton.Text = "Nuovo immobile";
            // Every tap opens a fresh, empty insert form.
            ImmobileButton.Clicked += (object sender, EventArgs e) => { ApriImmobile(); };
            ImmobileButton.MainColor = Configs.MainColors[0];
            ImmobileButton.IsVisible = true;
            ImmobileButton.IsEnabled = true;
            Separator.BackgroundColor = Configs.MainColors[0];
            // Starts loading as soon as the tab is created; the cards appear later, when the
            // request returns.
            CaricaImmobili();

        }
        private async void ApriImmobile()
        {
            var page = new NuovoImmobile(null);
            page.Title = "Inserisci Immobile";
            page.isModal = true;
            // When the modal closes, the current cards are removed and the list is fetched again
            // so a newly saved property shows up.
            page.OnModalClosed += (sender1, e1) =>
            {
                CustomFieldsView.Children.Clear();
                CaricaImmobili();
            };
            // OnNewOne chains into another insert form by calling this method again, which opens a
            // further modal with its own handlers.
            page.OnNewOne += (sender1, e1) =>
            {
                ApriImmobile();
            };

            var navPage = new Valsaria.UI.Pages.NavigationPage(page)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            // The Close item reloads the list first, then on the main thread clears the custom
            // controller page and closes the modal.
            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                CustomFieldsView.Children.Clear();
                CaricaImmobili();
                Device.BeginInvokeOnMainThread(() =>
                {
                    global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                    global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                });
            }));


            // The modal is awaited open before being registered as the custom controller page; the
            // Close item later calls ResetCustomControllerPage to undo this registration.
            await global::Prometheus.Navigation.ControllerPage.OpenModalPageAsync(navPage);

            global::Prometheus.Navigation.ControllerPage.SetCustomControllerPage(navPage);

        }
        public void CaricaImmobili()
        {

            // Only the action key is sent; the reply is read as ImmobiliHttpResponse.
            var values = new Dictionary<string, string>();
            values["action"] = "get_immobili";

            var helper = new global::Prometheus.Core.Utils.HttpHelper();

            helper.Post<ImmobiliHttpResponse>("api_immobile.php", values);
            helper.OnResult += async (object sender, EventArgs e) =>
            {
                var response = ((HttpHelperEventArgs<ImmobiliHttpResponse>)e).response;

                // Only Success == 1 updates the list; any other value leaves the current cards
                // untouched and shows no message.
                if (response.Success == 1)
                {
                    immobili = response.immobili;
                    BuildCustomFieldsView();
                }
            };
            // Failures reported by the helper show the generic unknown-error dialog through
            // Prometheus.DisplayUnknownError.
            helper.OnError += async (object sender, Exception e) =>
            {
                await Prometheus.DisplayUnknownError(e);
            };
        }
        private void BuildCustomFieldsView()
        {
            // Clearing first makes a rebuild replace the cards rather than append to them; a null
            // or empty list then hides the container.
            CustomFieldsView.Children.Clear();
            if (immobili == null || immobili.Count == 0)
            {
                CustomFieldsView.IsVisible = false;

            }
            else
            {
                CustomFieldsView.IsVisible = true;
                foreach (Immobile immobile in immobili)
                {

                    var mainlayout = new StackLayout()
                    {
                        BackgroundColor = Color.White,
                        Padding = new Thickness(15),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // The tap handler captures this iteration's immobile, so each card opens its
                    // own property by id.
                    var recognizer = new TapGestureRecognizer();
                    recognizer.Tapped += async (object sender, EventArgs args) =>
                    {
                        var page = new NuovoImmobile(immobile.id);
                        page.Title = "Modifica Immobile";
                        page.isModal = true;
                        page.OnModalClosed += async (sender1, e1) =>
                        {
                        };
                        var navPage = new Valsaria.UI.Pages.NavigationPage(page)
                        {
                            BarBackgroundColor = Configs.MainColors[0],
                            BarTextColor = Configs.TextColors[0]
                        };
                        // Unlike the insert flow, closing the edit form does not reload the list,
                        // so edits appear only after another CaricaImmobili call.
                        navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                                global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                            });
                        }));
                        await global::Prometheus.Navigation.ControllerPage.OpenModalPageAsync(navPage);
                        global::Prometheus.Navigation.ControllerPage.SetCustomControllerPage(navPage);
                    };
                    recognizer.NumberOfTapsRequired = 1;
                    mainlayout.GestureRecognizers.Add(recognizer);
                    // The heading reads address, then postal code and town, then the province code
                    // in parentheses, e.g. "A, B C (D) ". FontFamily is the font name on iOS, an
                    // asset path with a #family suffix on Android, and null, the default font,
                    // elsewhere; every label below repeats this choice.
                    var label = new Label { Text = immobile.indirizzo + ", " + immobile.cap + " " + immobile.comune + " (" + immobile.sigla + ") ", FontSize = 18, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);

                    label = new Label { Text = "N. Camere: " + immobile.n_camere, FontSize = 16, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);

                    label = new Label { Text = "N. Bagni: " + immobile.n_bagni, FontSize = 16, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);

                    label = new Label { Text = immobile.link_tipo_1, FontSize = 18, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Bold" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Bold.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);

                    label = new Label { Text = "Link 1: " + immobile.link_sito_1, FontSize = 15, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);

                    label = new Label { Text = "ICAL 1: " + immobile.link_1, FontSize = 15, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);

                    // Only the string "0" marks the property inactive; any other value, null
                    // included, shows ATTIVO.
                    string attivo = "ATTIVO";
                    if (immobile.attivo == "0")
                    {
                        attivo = "NON ATTIVO";
                    }
                    label = new Label { Text = attivo, FontSize = 18, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Bold" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Bold.ttf#Poppins-Regular" : null };
                    mainlayout.Children.Add(label);


                    // The second link block is added only when its ICAL link, site link and link
                    // type are all non-blank; its status label reads the same attivo field as the
                    // first block.
                    if (!string.IsNullOrWhiteSpace(immobile.link_2) && !string.IsNullOrWhiteSpace(immobile.link_sito_2) && !string.IsNullOrWhiteSpace(immobile.link_tipo_2))
                    {
                        label = new Label { Text = immobile.link_tipo_2, FontSize = 18, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Bold" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Bold.ttf#Poppins-Regular" : null };
                        mainlayout.Children.Add(label);

                        label = new Label { Text = "Link 1: " + immobile.link_sito_2, FontSize = 15, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                        mainlayout.Children.Add(label);

                        label = new Label { Text = "ICAL 1: " + immobile.link_2, FontSize = 15, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null };
                        mainlayout.Children.Add(label);

                        attivo = "ATTIVO";
                        if (immobile.attivo == "0")
                        {
                            attivo = "NON ATTIVO";
                        }
                        label = new Label { Text = attivo, FontSize = 18, FontFamily = (Device.RuntimePlatform == Device.iOS) ? "Poppins-Bold" : (Device.RuntimePlatform == Device.Android) ? "Fonts/Poppins-Bold.ttf#Poppins-Regular" : null };
                        mainlayout.Children.Add(label);

                    }

                    // Each card is followed by a 0.5-high separator in the main color, including
                    // the last card.
                    var viewSeparator = new StackLayout
                    {
                        HeightRequest = 0.5,
                        BackgroundColor = Configs.MainColors[0]
                    };
                    CustomFieldsView.Children.Add(mainlayout);
                    CustomFieldsView.Children.Add(viewSeparator);

                }
            }


        }

    }

    /// <summary>
    /// Reply for get_immobili: Success comes from the HttpResponse base, and immobili holds the
    /// properties.
    /// </summary>
    public class ImmobiliHttpResponse : HttpResponse
    {
        public List<Immobile> immobili { get; set; }
    }
}
