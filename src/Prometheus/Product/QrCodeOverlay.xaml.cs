using Prometheus.Core;
using Prometheus.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Valsaria.Widgets.Core;

namespace Prometheus.Product
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class QrCodeOverlay : ContentView
	{
		/// <summary>
		/// Set this to true before the countdown ends to keep the page from being popped.
		/// </summary>
		public bool AbortProgression;
        public QrCodeOverlay(string infoText=null)
		{
			InitializeComponent();
    		// Keeps the frame square by matching its width to its current height.
    		squareView.PropertyChanged += (sender, e) => {
				if (e.PropertyName == "Height")
				{
					squareView.WidthRequest = squareView.Height;
				}
			};
            if(!string.IsNullOrWhiteSpace(infoText)){
                infoLabel.Text=infoText;
            }
            squareView.StrokeColor = Configs.MainColors[0];
            infoLabel.TextColor = Configs.MainColors[0];
            prBar.BarColor=Configs.MainColors[0];
		}

		/// <summary>
		/// Animates the bar to zero over 10000 ms, that is 10 seconds. Then it pops the page unless
		/// the animation was cancelled or AbortProgression was set in the meantime.
		/// </summary>
		public async void ChangeProgress()
		{
			bool cancelled = await prBar.ProgressTo(0, 10000, Easing.Linear);
			if (!cancelled && !AbortProgression)
			{
				ControllerPage.PopBack(true);				
			}
		}

	}
}
