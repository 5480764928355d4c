/*
 * Builds the first-theme order detail page for a reservation and an order id. Two flags say
 * whether to show a success alert and whether the user arrived from a Satispay payment.
 */
using Prometheus.Core.Entities;
using Prometheus.Product;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
	public class OrderDetailPage:IThemedPage
	{
        public PrenotazioneNew CurrentPrenotazione { get; set;}
        private string IdOrder { get; set; }
		bool DisplaySuccessAlert { get; set; }
        bool FromSatispay { get; set; }
		public OrderDetailPage(PrenotazioneNew currentPrenotazione,string idOrder,bool displaySuccessAlert = false,bool fromSatispay=false)
		{
            CurrentPrenotazione = currentPrenotazione;
            IdOrder = idOrder;
			DisplaySuccessAlert = displaySuccessAlert;
            FromSatispay = fromSatispay;
		}

		public Page GetThemedPage(params object[] args)
		{
			// The second argument of the themed constructor is always null. The rest keep the
			// order of this class's constructor.
			return new global::Prometheus.FirstTheme.Product.OrderDetailPage(CurrentPrenotazione,null,IdOrder,DisplaySuccessAlert,FromSatispay);
		}
	}
}
