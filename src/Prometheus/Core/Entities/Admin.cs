/*
 * Holds an administrator record as string properties plus a list of images, and defines value
 * equality over it. Equals compares ten scalar fields and the image list. data_loc, lat, lng and
 * pwd play no part, so two records that differ only in those fields count as equal.
 */
using System;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
	public class Admin {
		public string cognome { get; set; }
		public string colore { get; set; }
		public string data_loc { get; set; }
		public string email { get; set; }
		public string id { get; set; }
		public string id_attivita { get; set; }
		public string last_login { get; set; }
		public string lat { get; set; }
		public string lng { get; set; }
		public string nome { get; set; }
		public string pwd { get; set; }
		public string token { get; set; }
		public string user { get; set; }
		public List<Image> user_image { get; set; }
		public string visibilita { get; set; }

		/// <summary>
		/// Every field check runs even after a mismatch, and the flag only ever goes from true to
		/// false. Images are compared pairwise by position with Image.Equals, so the same images in
		/// another order are unequal. Two null lists are equal, while exactly one null list is not.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not Admin)
				return false;
			bool equals = true;
			Admin o = (Admin)obj;
			if (this.cognome != o.cognome) equals = false;
			if (this.colore != o.colore) equals = false;
			if (this.email != o.email) equals = false;
			if (this.id != o.id) equals = false;
			if (this.id_attivita != o.id_attivita) equals = false;
			if (this.last_login != o.last_login) equals = false;
			if (this.nome != o.nome) equals = false;
			if (this.token != o.token) equals = false;
			if (this.user != o.user) equals = false;
			if (this.visibilita != o.visibilita) equals = false;
			if (this.user_image != null && o.user_image != null) {
				if (this.user_image.Count != o.user_image.Count) equals = false;
				else {
					for (int i = 0; i < this.user_image.Count; i++) {
						if (!this.user_image[i].Equals(o.user_image[i]))
							equals = false;
					}
				}
			} else if (this.user_image != null && o.user_image == null || this.user_image == null && o.user_image != null)
				equals = false;
			return equals;
		}
	}
}
