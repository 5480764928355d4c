/*
 * Defines a home-page element that lists events, and the event summary it holds, both with
 * field-by-field equality. Event compares its events in order through Evento.Equals, and Evento
 * adds a formatted start date for display.
 */
using System;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {

	public class Event : IHomePageElement {
		public string id_elemento { get; set; }
		public string num_righe { get; set; }
		public string tipo { get; set; }
		public List<Evento> eventi { get; set; }

		public override bool Equals(object obj) {
			if (obj is not Event)
				return false;
			bool equals = true;
			Event o = (Event)obj;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.num_righe != o.num_righe) equals = false;
			if (this.tipo != o.tipo) equals = false;
			// Two null lists are equal and exactly one null list is not. Otherwise the counts must
			// match and each pair at the same position must be equal.
			if (this.eventi != null && o.eventi != null) {
				if (this.eventi.Count != o.eventi.Count) equals = false;
				else {
					for (int i = 0; i < this.eventi.Count; i++) {
						if (!this.eventi[i].Equals(o.eventi[i]))
							equals = false;
					}
				}
			} else if (this.eventi != null && o.eventi == null || this.eventi == null && o.eventi != null)
				equals = false;
			return equals;
		}
	}
	public class Evento {
		public string id_prodotto { get; set; }
		public string titolo { get; set; }
		public string data_inizio { get; set; }
		public string preview { get; set; }
		public string ParsedData {
			get {
				try {
					// Expects exactly year-month-day and 24-hour time with seconds. The output
					// spells the month out in the current culture's language. A null or
					// differently shaped data_inizio falls into the catch and shows "Nessuna
					// data".
					return DateTime.ParseExact(data_inizio, "yyyy-MM-dd HH:mm:ss", null).ToString("dd MMMM yyyy alle HH:mm");
				} catch (Exception) {
					return "Nessuna data";
				}
			}
		}
		
		public override bool Equals(object obj) {
			if (obj is not Evento)
				return false;
			bool equals = true;
			Evento o = (Evento)obj;
			if (this.id_prodotto != o.id_prodotto) equals = false;
			if (this.titolo != o.titolo) equals = false;
			if (this.data_inizio != o.data_inizio) equals = false;
			if (this.preview != o.preview) equals = false;
			return equals;
		}
	}
}
