/*
 * Represents a check-in reply as an HttpResponse subtype, adding the check-in result, a
 * disclaimer, the related activity and object, and a user.
 */
using Valsaria.Utils;
using Prometheus.Core.Entities;

namespace Prometheus.Core
{
	public class CheckinHttpResponse: HttpResponse
	{
		public int checkin_effettuato { get; set; }

		public string disclaimer { get; set; }

		public string id_attivita { get; set; }

		public string id_oggetto { get; set; }

		public string oggetto { get; set; }

		public Entities.User user { get; set; }
	}
}
