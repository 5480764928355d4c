/*
 * Carries FasciaOraria slots together with a gg_settimana string.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
	public class BloccoAgendaHttpResponse : HttpResponse
	{
		public List<FasciaOraria> fasce_orarie { get; set; }

        public string gg_settimana { get; set; }
    }
}
