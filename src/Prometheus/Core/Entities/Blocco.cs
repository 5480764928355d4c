/*
 * Plain data record tied to a booking, with start and end strings, numero_sovrapp as an integer
 * and occupato as a flag, and no behaviour of its own.
 */
namespace Prometheus.Core.Entities {
	public class Blocco {
		public string id_prenotazione { get; set; }
		public string data_servizio { get; set; }
		public string data_servizio_fine { get; set; }
		public int numero_sovrapp { get; set; }
		public bool occupato { get; set; }
	}
}
