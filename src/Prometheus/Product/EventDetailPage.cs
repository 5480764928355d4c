/*
 * Wraps a list of Evento items in the first-theme event detail page. Selecting one opens the
 * /product route for that item's id_prodotto.
 */
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
	public class EventDetailPage : IThemedPage
	{
        LoadingPage themedPage { get; set; }
        public List<Evento> Eventi { get; set; }

        public EventDetailPage(List<Evento> eventi)
        {
            Eventi = eventi;
        }

		public Page GetThemedPage(params object[] args)
		{
			// Each call builds and stores a new themed page, and the selection handler is attached
			// only to that instance.
			themedPage = new global::Prometheus.FirstTheme.Product.EventDetailPage(Eventi);
			((global::Prometheus.FirstTheme.Product.EventDetailPage)themedPage).ItemSelected+= async (sender, e) => 
            {
                var selectedItem = e.SelectedItem; 
                // The selected item is cast directly, so any list entry that is not an Evento
                // throws here.
                Evento selected = (Evento)selectedItem;
                Prometheus.OpenUrl($"/product/{selected.id_prodotto}");
            };
			return themedPage;
		}
	}
}
