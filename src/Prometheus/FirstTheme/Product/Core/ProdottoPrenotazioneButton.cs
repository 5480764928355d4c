/*
 * Image button that carries a ProdottiPrenotazione in a bindable property, so the product can be
 * set from a binding or in code, as ProductCartView does.
 */
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
    public class ProdottoPrenotazioneButton: Valsaria.UI.Widgets.ImageButton
    {
        public ProdottoPrenotazioneButton()
        {
            
        }

        public ProdottiPrenotazione Prodotto {
            get { return (ProdottiPrenotazione)GetValue(ProdottoProperty); }
            set { SetValue(ProdottoProperty, value); }
        }

        /// <summary>
        /// The property defaults to null and binds one way.
        /// </summary>
        public static BindableProperty ProdottoProperty =
             BindableProperty.Create("Prodotto", typeof(ProdottiPrenotazione), typeof(ProdottoPrenotazioneButton), default(ProdottiPrenotazione),BindingMode.OneWay, propertyChanged: HandleCurrentDataSourceChanged);

        /// <summary>
        /// The callback casts the bindable to this class, so it only works when the property is set
        /// on a ProdottoPrenotazioneButton.
        /// </summary>
        private static void HandleCurrentDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (ProdottoPrenotazioneButton)bindable;
            var nv = (ProdottiPrenotazione)newValue;
            cell.Prodotto = nv;
        }
    }
}
