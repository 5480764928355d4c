/*
 * Shows the given Portata's name, upper-cased, as the view's title.
 */
using System;

using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class PortataView : ContentView
    {
        public PortataView(global::Prometheus.Core.Entities.Portata currentPortata)
        {
            InitializeComponent();

            PortataTitle.Text = currentPortata.name.ToUpper();
        }
    }
}
