/*
 * Event data pairing one ProdottiPrenotazione with an ObservableCollection of them. Both are
 * stored by reference, so changes a handler makes to the collection raise CollectionChanged for
 * anything bound to it.
 */
using System;
using System.Collections.ObjectModel;
using Prometheus.Core.Entities;

namespace Prometheus.Core.EventsArgs
{
    public class DeleteProductEventArgs : System.EventArgs
    {
        public ProdottiPrenotazione Prod { get; set; }
        public ObservableCollection<ProdottiPrenotazione> DataSource { get; set; }

        public DeleteProductEventArgs(ProdottiPrenotazione Prod, ObservableCollection<ProdottiPrenotazione> DataSource)
        {
            this.Prod = Prod;
            this.DataSource = DataSource;
        }
    }
}
