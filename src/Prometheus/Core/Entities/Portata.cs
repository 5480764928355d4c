/*
 * Groups a name and an order string with a ProdottoPrenotazione list and a ProductOther list. Both
 * lists stay null until assigned.
 */
using System.Collections.Generic;

using Prometheus.Core.Entities;


namespace Prometheus.Core.Entities
{
    public class Portata
    {
            public string name { get; set; }
            public string order { get; set; }
            public List<ProdottoPrenotazione> products { get; set; }
            public List<ProductOther> products_other { get; set; }
    }
}
