/*
 * Builds the first-theme order page from three values: whether to show a success alert, whether
 * the cart is a table cart, and an optional reservation list.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Product;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using static Prometheus.Navigation.ControllerPage;

namespace Prometheus.Product
{
	public class NewOrderPage:IThemedPage
	{
		bool DisplaySuccessAlert { get; set; }

        bool IsTableCart { get; set; }
        List<PrenotazioneNew> Prenotazioni { get; set; }

        /// <summary>
        /// Every argument is optional. With no arguments there is no alert, no table cart and a
        /// null reservation list, which is how Braintree3DPage calls it after a payment.
        /// </summary>
        public NewOrderPage(bool displaySuccessAlert = false,bool isTableCart=false,List<PrenotazioneNew> reservations=null)
		{
			DisplaySuccessAlert = displaySuccessAlert;
            IsTableCart = isTableCart;
            Prenotazioni = reservations;
		}

		public Page GetThemedPage(params object[] args)
		{
			return new global::Prometheus.FirstTheme.Product.NewOrderPage(DisplaySuccessAlert,IsTableCart,Prenotazioni)
            {
            };
		}
	}
}
