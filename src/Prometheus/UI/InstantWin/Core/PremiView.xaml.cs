/*
 * Renders one instant-win prize and opens its detail page when tapped. The constructor builds the
 * title from the prize's own text or, if that is blank, a localized voucher label with the
 * formatted amount. It copies the same image into three image views and adds a single-tap
 * recognizer. The tap opens a PremioPage, wrapped in a navigation page with a close button, as a
 * modal.
 */
using System;
using Valsaria;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI;
using FFImageLoading.Forms;
using Prometheus.UI.Lotteria;
using Prometheus.UI.InstantWin;
using Prometheus.FirstTheme.Product;
using Prometheus.Navigation;

namespace Prometheus.UI.InstantWin.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PremiView : ContentView
    {
        private InstantWinPage.PremioWinClass _premio { get; set; }

        public PremiView(InstantWinPage.PremioWinClass premio)
        {
            InitializeComponent();

            _premio = premio;

            if (_premio != null)
            {
                // The title always starts with a space, so a premio_testo of "Bici" gives " Bici".
                string titlew = " ";

                if (!string.IsNullOrWhiteSpace(_premio.premio_testo))
                    titlew += _premio.premio_testo;
                else
                    titlew += global::Prometheus.Resources.Strings.Get("buono_spesa") +" di "+Prometheus.NumberFormat( _premio.premio);

                TitleLbl.Text = titlew;

                // A failing image assignment is swallowed, so the tap handler below is still
                // attached.
                try
                {
                    Image1.Source = _premio.image;
                    Image2.Source = _premio.image;
                    Image3.Source = _premio.image;
                }
                catch { }


                var gesture = new TapGestureRecognizer();
                gesture.Tapped += async (sender, args) =>
                {
                    // The handler reads _premio when tapped and passes an empty first argument,
                    // the prize id and the amount string.
                    PremioPage premio = new PremioPage("", _premio.id_premio, _premio.premio, null);

                    premio.Title = "Dettaglio Premio";
                    premio.isModal = true;


                    Valsaria.UI.Pages.NavigationPage navPage = new Valsaria.UI.Pages.NavigationPage(premio) { BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0], BarTextColor = global::Prometheus.Core.Configs.TextColors[0] };
                    navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Resetting the custom controller page undoes the
                            // SetCustomControllerPage call made after opening, and it runs before
                            // the modal is dismissed.
                            ControllerPage.ResetCustomControllerPage();

                            ControllerPage.CloseModalPage();
                        });
                    }));

                    await ControllerPage.OpenModalPageAsync(navPage);
                    // This runs only once the modal open has been awaited.
                    ControllerPage.SetCustomControllerPage(navPage);
                };
                gesture.NumberOfTapsRequired = 1;
                PremioStk.GestureRecognizers.Add(gesture);
            }
        }
    }
}
