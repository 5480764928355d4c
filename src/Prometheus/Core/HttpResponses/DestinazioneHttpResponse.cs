/*
 * Carries a list of Opzioni in opzioni_destinazione.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class DestinazioneHttpResponse : HttpResponse
    {
        public List<Opzioni> opzioni_destinazione { get; set; }
    }
}
