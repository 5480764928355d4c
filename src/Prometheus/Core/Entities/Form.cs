/*
 * Plain data record of a form placed on a page: its fields, conditional field values and display
 * settings, with no behaviour. login_requested is text while dimensionamento_impianto is a
 * boolean.
 */
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
	public class Form : IPageElement {
		public List<MissingField> campi { get; set; }
		public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }
		public string id { get; set; }
		public string id_attivita { get; set; }
		public string ordine { get; set; }
		public string testo { get; set; }
		public string titolo { get; set; }
		public string ultimo_invio { get; set; }
		public string login_requested { get; set; }
		public bool dimensionamento_impianto { get; set; }
		public string tipo { get; set; }
		public string visualizza_titolo { get; set; }
		public string id_form_iscritto { get; set; }
	}
}
