/*
 * Carries the login result: identity fields, a token, the user object and admin activities. The
 * three optional admin flags are nullable bools, each exposed through a property that turns a
 * missing value into false.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
	using Activity = global::Prometheus.Core.Entities.Activity;
	using User = global::Prometheus.Core.Entities.User;

	public class LoginHttpResponse : HttpResponse
	{
		public string cognome { get; set; }
		public object email { get; set; }
		public string id_iscritto { get; set; }
		public string nome { get; set; }
		public string token { get; set; }
		public bool? is_admin { get; set; }
		public bool? vis_carrello_admin { get; set; }
		public bool? vis_calendar_admin { get; set; }
		public bool validate { get; set; }

		/// <summary>
		/// For example, is_admin null or absent gives false, and true gives true.
		/// </summary>
		public bool IsAdmin
		{
			get
			{
				if (is_admin.HasValue)
					return is_admin.Value;
				return false;
			}
		}
		public bool VisCarrelloAdmin
		{
			get
			{
				if (vis_carrello_admin.HasValue)
					return vis_carrello_admin.Value;
				return false;
			}
		}
		public bool VisClendarAdmin
		{
			get
			{
				if (vis_calendar_admin.HasValue)
					return vis_calendar_admin.Value;
				return false;
			}
		}
		public User user { get; set; }
		public List<Activity> admin_activities { get; set; }
	}
}
