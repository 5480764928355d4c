/*
 * Plain category record whose documenti holds DocumentoCategoria items. With no Equals override,
 * two instances compare by reference.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prometheus.Documents;


namespace Prometheus.Core.Entities
{
    public class ProgettiCategorie
    {
        public string cancellato { get; set; }
        public List<DocumentoCategoria> documenti { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string testo { get; set; }
        public string titolo { get; set; }
        public string visibilita { get; set; }
    }
}
