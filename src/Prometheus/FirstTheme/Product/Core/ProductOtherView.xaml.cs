/*
 * Shows one other product: its first image as a preview when there is one, the customer's full
 * name, a localized quantity line and the product name.
 */
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class ProductOtherView : ContentView
    {
        public ProductOtherView(ProductOther product)
        {
            InitializeComponent();
            if (product.images != null && product.images.Count > 0)
            {
                ProdImg.Source = product.images[0].Preview;
            }

            CutomerNameLbl.Text = $"{product.nome} {product.cognome}";
            QuantityLbl.Text =  $"{FirstTheme.Resources.Strings.Get("Amount")}: {product.qta}";
            ProdLbl.Text = product.nome_prodotto;
        }
    }
}
