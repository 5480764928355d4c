/*
 * Holds a single Prenotazione, read from the prenotazione key by the property name.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;

namespace Prometheus.Core.HttpResponses
{
	public class DeleteProdCartHttpResponse : HttpResponse
	{
		public Prenotazione prenotazione { get; set; }
	}
}
