/*
 * Draws one reward card from a Premio entity: a value or a text, its points threshold, and a
 * selected state that swaps the card's foreground and background colours and shows a collect
 * button. Tapping the card, when the reward has an id, or the collect handler opens a modal detail
 * page wrapped in a navigation page. Closing that modal raises ItemRefreshed only if the detail
 * page reports a change.
 */
using System;
using System.Linq;
using Prometheus.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Prometheus.FirstTheme.User.Core
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class PremioView : ContentView
	{
        private bool _isSelected { get; set; } = false;
        /// <summary>
        /// Each assignment recolours the card at once through SetColor.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                SetColor();
            }
        }

        private Color _mainColor { get; set; }
        /// <summary>
        /// Setting this colour pushes it to the frame border and to all three labels in one step.
        /// SetColor chooses which palette entry goes here.
        /// </summary>
        private Color MainColor
        {
            get
            {
                return _mainColor;
            }
            set
            {
                _mainColor = value;
                MainFrame.BorderColor = _mainColor;
                PremioTitle.TextColor = _mainColor;
                PremioValue.TextColor = _mainColor;
                PremioSubTitle.TextColor = _mainColor;
            }
        }

        private global::Prometheus.Core.Entities.Premio _premio { get; set; }

        /// <summary>
        /// Raised after the detail modal is closed, and only when the detail page's Changed flag is
        /// true.
        /// </summary>
        public EventHandler ItemRefreshed { get; set; }

        public PremioView (global::Prometheus.Core.Entities.Premio premio)
		{
			InitializeComponent ();

            _premio = premio;

            LoadView();
		}

        private void LoadView()
        {
            // A null reward leaves the XAML defaults untouched, with no colours, texts or tap
            // handler set.
            if(_premio == null)
            {
                // Errore
                return;
            }

            SetColor();

            // The check is an exact string comparison with "0.00". That value shows premio_testo
            // in a smaller bold font instead of a formatted amount. Any other string, including
            // "0", goes through NumberFormat.
            if(_premio.premio != "0.00")
            {
                PremioTitle.Text = FirstTheme.Resources.Strings.Get("buono_di");
                PremioValue.Text = Prometheus.NumberFormat(_premio.premio, true);
            }
            else
            {
                PremioTitle.IsVisible = false;
                PremioValue.FontSize = 14;
                PremioValue.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null;
                PremioValue.Text = _premio.premio_testo;
            }
            PremioSubTitle.Text = "* " + _premio.soglia + " " + FirstTheme.Resources.Strings.Get("punti");

            // Only rewards with a non-blank id get a tap handler, and the lambda reads _premio at
            // the moment of the tap.
            if (!String.IsNullOrWhiteSpace(_premio.id_premio))
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, arg) =>
                {
                    ApriPremio(_premio.id_tessera_master, _premio.id_premio, _premio.premio);
                };
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                PremioStk.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }

        /// <summary>
        /// Opens the same detail page as a tap, but without the id check made in LoadView.
        /// </summary>
        void ConfirmCollect(object sender, EventArgs e)
        {
            ApriPremio(_premio.id_tessera_master, _premio.id_premio, _premio.premio);
        }

        private async void ApriPremio(string id_tessera, string id_premio, string buono)
        {
            Product.PremioPage tessera = new Product.PremioPage(id_tessera, id_premio, buono)
            {
                Title = "Dettaglio Premio"
            };

            tessera.isModal = true;

            var navPage = new Valsaria.UI.Pages.NavigationPage(tessera)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0],
            };

            // The close item first raises ItemRefreshed when the page changed. It then resets the
            // custom controller page and closes the modal on the main thread.
            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                if (tessera.Changed)
                {
                    ItemRefreshed?.Invoke(this, new EventArgs());
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                    global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                });
            }));

            // The navigation page is registered as the custom controller page only after the modal
            // has opened, and the close item resets it again.
            await global::Prometheus.Navigation.ControllerPage.OpenModalPageAsync(navPage);
            global::Prometheus.Navigation.ControllerPage.SetCustomControllerPage(navPage);
        }

        private void SetColor()
        {
            // A selected card inverts the palette: the foreground uses TextColors[0], the
            // background uses MainColors[0], and the collect button stack is shown.
            if(IsSelected)
            {
                MainColor = Configs.TextColors[0];
                MainFrame.BackgroundColor = Configs.MainColors[0];
                ButtonStack.IsVisible = true;
                CollectButton.Text = "Puoi ritirare il Premio";
            }
            else
            {
                MainColor = Configs.MainColors[0];
                MainFrame.BackgroundColor = Configs.TextColors[0];
                ButtonStack.IsVisible = false;
            }
        }
    }
}
