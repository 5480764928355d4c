/*
 * Shows a given list of events in the page's list view and passes each row tap to whoever set
 * ItemSelected. It then clears the selection so the same row can be tapped again.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Prometheus.Core.Entities;
using Prometheus.Core;
using System.Runtime;
using System;
using Prometheus.Core.HttpResponses;
using Valsaria.Widgets.Core;
using Valsaria.Utils;
using Prometheus.Core.Utils;
using System.Net.Http;
using Valsaria.Resources;


namespace Prometheus.FirstTheme.Product
{
    public partial class EventDetailPage : LoadingPage
    {
        public EventDetailPage ( List<Evento> eventi )
        {
            InitializeComponent();

            listview.ItemsSource = eventi;
        }

        void EventSelected ( object sender, SelectedItemChangedEventArgs e )
        {
            // Clearing the selection below sets SelectedItem to null, so a null item is ignored
            // here rather than passed on.
            if ( e.SelectedItem != null )
            {
                ItemSelected?.Invoke(sender, e);
                listview.SelectedItem = null;
            }
        }

        public EventHandler<SelectedItemChangedEventArgs> ItemSelected { get; set; }
    }
}
