/*
 * Shows one spend tier of an instant-win game, filling two labels from a GiocateWinClass: the
 * formatted spend amount and the number of plays that spend earns.
 */
using Valsaria;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI;
using FFImageLoading.Forms;
using Prometheus.UI.Lotteria;
using Prometheus.UI.InstantWin;

namespace Prometheus.UI.InstantWin.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiocateView : ContentView
    {
        private InstantWinPage.GiocateWinClass _giocata { get; set; }

        public GiocateView(InstantWinPage.GiocateWinClass giocata)
        {
            InitializeComponent();

            _giocata = giocata;

            // A null tier leaves both labels with whatever text the XAML gives them.
            if (_giocata != null)
            {
                SpesaLbl.Text = "Spesa di " +Prometheus.NumberFormat(_giocata.spesa);
                GiocataLbl.Text = "n. "+ _giocata.numero_giocate+ " giocate";
            }
        }
    }
}
