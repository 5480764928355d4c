/*
 * Subclass of ProdottoPrenotazione whose nome, id_prodotto, qta and images hide the base
 * properties. A reference typed as the base class reads the separate base values.
 */
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class ProductOther: ProdottoPrenotazione
    {
        public  string nome { get; set; }
        public  string cognome { get; set; }
        public  string id_prodotto { get; set; }
        public  string nome_prodotto { get; set; }
        public  string qta { get; set; }
        
        public List<Image> images { get; set; }
    }
}
