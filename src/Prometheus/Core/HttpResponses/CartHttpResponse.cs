/*
 * Holds the cart's reservations, read from the prenotazioni key into a list of Prenotazione
 * objects.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
	public class CartHttpResponse : HttpResponse
	{
		[JsonProperty("prenotazioni")]
		public List<Prenotazione> Prenotazioni { get; set; }
	}
}
