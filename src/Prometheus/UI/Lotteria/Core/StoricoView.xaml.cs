/*
 * Shows one past lottery as a history card: title, optional image, text, opening and closing
 * times, the draw date, any prize, the number the user played and the drawn number. Every value
 * comes from the LotteriaClass passed to the constructor and is read once. DateTime.Parse converts
 * the start, end and draw strings and throws on a null or malformed value. Colors mark the
 * outcome: green for prize and drawn number, red for the played number and the win message.
 */
using System;
using Valsaria;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Valsaria.UI.Pages;
using Valsaria.UI;


namespace Prometheus.UI.Lotteria.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoricoView : ContentView
    {
        private LotteriaPage.LotteriaClass _lotteria { get; set; }

		public StoricoView(LotteriaPage.LotteriaClass lotteria)
		{
			InitializeComponent();

			_lotteria = lotteria;

			if (_lotteria != null)
			{
				TitleLbl.Text = _lotteria.titolo;


				// Image errors are swallowed so the rest of the card is still filled.
				try
                {
					if(!string.IsNullOrWhiteSpace(_lotteria.image))
                    {
						image.IsVisible = true;
						image.Source = _lotteria.image;
                    }
						
                }
				catch { }

				TestoLbl.Text = _lotteria.testo;

				// Start and end are shown with day, month, year, hour and minute.
				InizioLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("gioco_open")+" "+DateTime.Parse(_lotteria.data_inizio).ToString("dd/MM/yyyy HH:mm");
				FineLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("gioco_close") + " " + DateTime.Parse(_lotteria.data_fine).ToString("dd/MM/yyyy HH:mm");

				// When the actual draw time equals the zero sentinel, the scheduled draw date is
				// shown as a date only; otherwise the actual draw is shown with its time.
				if(_lotteria.data_estrazione_effettiva == "0000-00-00 00:00:00")
                {
					EstrazioneLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("gioco_estrazione") + " " + DateTime.Parse(_lotteria.data_estrazione).ToString("dd/MM/yyyy");
				}
                else
                {
					EstrazioneLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("gioco_estrazione") + " " + DateTime.Parse(_lotteria.data_estrazione_effettiva).ToString("dd/MM/yyyy HH:mm");
				}


				// A positive amount takes priority over premio_testo; if neither is set, PremioLbl
				// keeps its XAML text and color.
				if(_lotteria.premio>0)
				{
					PremioLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("premio_") + " " + Prometheus.NumberFormat(_lotteria.premio)+" "+ global::Prometheus.FirstTheme.Resources.Strings.Get("sul_buono");
					PremioLbl.TextColor = Color.Green;
				}
				else if(!string.IsNullOrWhiteSpace(_lotteria.premio_testo))
                {
					PremioLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("premio_") + " " + _lotteria.premio_testo;
					PremioLbl.TextColor = Color.Green;
				}

				// A blank played number hides the label instead of showing an empty value.
				if (!string.IsNullOrWhiteSpace(_lotteria.numero_giocato))
				{
					GiocataLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("number_played") + " " + _lotteria.numero_giocato;
					GiocataLbl.TextColor = Color.Red;
					GiocataLbl.IsVisible = true;
				}
				else
					GiocataLbl.IsVisible = false;

				// A drawn number of "0" hides only VincitoreLbl; HaivintoLbl is not touched on
				// that path.
				if (_lotteria.numero_estratto != "0")
				{
					VincitoreLbl.IsVisible = true;
					VincitoreLbl.TextColor = Color.Green;
					VincitoreLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("numero_win_") + " " + _lotteria.numero_estratto;

					// This is an exact string match, so a played "07" does not match a drawn "7",
					// while "17" against "17" shows the win label.
					if(!string.IsNullOrWhiteSpace(_lotteria.numero_giocato) && _lotteria.numero_giocato == _lotteria.numero_estratto)
                    {
						HaivintoLbl.IsVisible = true;
						HaivintoLbl.TextColor = Color.Red;
						HaivintoLbl.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("u_win")+ "!!";

					}
					else
						HaivintoLbl.IsVisible = false;
				}
				else
					VincitoreLbl.IsVisible = false;
			}
		}
	}
}
