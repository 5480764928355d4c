/*
 * Response type for the api_immobile.php requests, adding an option list, a height value and a
 * disabled flag to the base HttpResponse.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.User
{
	public class ImmobileHttpResponse : HttpResponse
    {
		public List<Opzioni> opzioni_destinazione { get; set; }
		public int opzioni_height_destinazione { get; set; }
		public bool disabled { get; set; }
    }
}
