/*
 * Lists other products under a heading by adding one ProductOtherView per entry to otherProdsView.
 * A null lbl_text keeps the default heading, and a null list leaves the container empty but still
 * visible.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class OtherProductsView : ContentView
    {
        public string LblText { get; set; } = "ALTRI AL TUO TAVOLO";
        public OtherProductsView(List<ProductOther> prodList = null, string lbl_text = null)
        {
            InitializeComponent();
            if(lbl_text != null)
            {
                LblText = lbl_text;
            }

            Lbl.Text = LblText;

            if (prodList != null)
            {
                foreach (ProductOther p in prodList)
                {
                    ProductOtherView prodView = new ProductOtherView(p);
                    otherProdsView.Children.Add(prodView);
                }
            }

            otherProdsView.IsVisible = true;
        }
    }
}
