/*
 * Holds a list of PrenotazioneNew orders in prenotazioni.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class OrderListHttpResponse : HttpResponse
    {
        public List<PrenotazioneNew> prenotazioni { get; set; }
    }
}
