/*
 * Plain data record of a saved card, with a masked number, expiry, type, gateway and owner ids.
 * Every field, including success, is a string.
 */
namespace Prometheus.Core.Entities {
	public class CreditCard {
		public string carta_maschera { get; set; }
		public string carta_scadenza { get; set; }
		public string carta_tipo { get; set; }
		public string datetime { get; set; }
		public string gateway { get; set; }
		public string id { get; set; }
		public string id_attivita { get; set; }
		public string id_iscritto { get; set; }
		public string success { get; set; }
	}
}
