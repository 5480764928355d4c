/*
 * Wraps a single ProdottoPrenotazione in prenotazione.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class EditBookHttpResponse : HttpResponse
    {
        public ProdottoPrenotazione prenotazione { get; set; }
    }
}
