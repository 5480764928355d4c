/*
 * Models a gallery block that can appear both in a page and on the home page, holding nested
 * galleries and images. It also compares two galleries by value. id_elemento and num_righe serve
 * the home-page interface.
 */
using System;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
	public class AppGallery : IPageElement, IHomePageElement {
		public string id { get; set; }
		public string id_attivita { get; set; }
		public List<AppGallery> gallerie { get; set; }
		public List<Image> immagini { get; set; }
		public string ordine { get; set; }
		public string titolo { get; set; }
		public string testo { get; set; }
		public string testo_pulito { get; set; }
		public string tipo { get; set; }
		public string visualizza_titolo { get; set; }

		//IHomePageElement
		public string id_elemento { get; set; }
		public string num_righe { get; set; }

		/// <summary>
		/// All ten scalar fields are compared, then immagini pairwise by position. The nested
		/// gallerie list is not compared, so galleries that differ only in sub-galleries are equal.
		/// Two null image lists count as equal, and exactly one null list counts as unequal.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not AppGallery)
				return false;
			bool equals = true;
			AppGallery o = (AppGallery)obj;
			if (this.id != o.id) equals = false;
			if (this.id_attivita != o.id_attivita) equals = false;
			if (this.ordine != o.ordine) equals = false;
			if (this.titolo != o.titolo) equals = false;
			if (this.testo != o.testo) equals = false;
			if (this.testo_pulito != o.testo_pulito) equals = false;
			if (this.tipo != o.tipo) equals = false;
			if (this.visualizza_titolo != o.visualizza_titolo) equals = false;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.num_righe != o.num_righe) equals = false;
			if (this.immagini != null && o.immagini != null) {
				if (this.immagini.Count != o.immagini.Count) equals = false;
				else {
					for (int i = 0; i < this.immagini.Count; i++) {
						if (!this.immagini[i].Equals(o.immagini[i]))
							equals = false;
					}
				}
			} else if (this.immagini != null && o.immagini == null || this.immagini == null && o.immagini != null)
				equals = false;
			return equals;
		}
	}
}
