/*
 * Summarises one chat for a list row, adding display-only properties on top of the raw fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prometheus.Core.Entities
{
	public class Chat
	{
		public string data { get; set; }
		public string id { get; set; }
		public List<Image> images { get; set; }
		public string indice_sede { get; set; }
		public string nome { get; set; }
		public int non_letti { get; set; }
		public string sede { get; set; }
		public string testo { get; set; }
		public string date_offset { get; set; }
		public string id_progetto { get; set; }

		public string cellTitle {
			get {
				return this.nome + " " + this.sede;
			}
		}
		/// <summary>
		/// Any non-zero unread count shows the badge, including a negative one.
		/// </summary>
		public Boolean BadgeVisible {
			get {
				if (this.non_letti == 0)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Text containing "image" anywhere, matched case-sensitively, is shown as a photo label.
		/// Null or blank text is returned unchanged.
		/// </summary>
		public string Testo {
			get {
				if (!string.IsNullOrWhiteSpace(testo) && testo.Contains("image"))
					return "📷 Foto";
				return testo;
			}
		}

	}
}
