/*
 * Defines the banner and text elements of the home page and the banner records beneath them, each
 * with field-by-field equality. A banner element holds a list of BannerElement entries, each
 * wrapping a Banner. BannerElement equality reaches into Banner through object.Equals.
 */
using System;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
	public class HomePageBannerElement : IHomePageElement {
		public List<BannerElement> elementi { get; set; }
		public string id_elemento { get; set; }
		public string num_righe { get; set; }
		public string tipo { get; set; }

		/// <summary>
		/// Only the interface fields are compared, not the elementi list, so two banner elements
		/// with different banners are equal.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not HomePageBannerElement)
				return false;
			bool equals = true;
			HomePageBannerElement o = (HomePageBannerElement)obj;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.num_righe != o.num_righe) equals = false;
			if (this.tipo != o.tipo) equals = false;
			return equals;
		}


	}

	public class BannerElement {
		public Banner banner { get; set; }
		public string id { get; set; }
		public string id_banner { get; set; }
		public string id_elemento { get; set; }
		public int index { get; set; }
		public string posizione { get; set; }
		public string tipo { get; set; }

		/// <summary>
		/// index is an integer compared by value, and the other fields are strings compared
		/// ordinally.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not BannerElement)
				return false;
			bool equals = true;
			BannerElement o = (BannerElement)obj;
			if (this.id != o.id) equals = false;
			if (this.id_banner != o.id_banner) equals = false;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.index != o.index) equals = false;
			if (this.posizione != o.posizione) equals = false;
			if (this.tipo != o.tipo) equals = false;
			// object.Equals lets a null banner on either side compare without throwing, and null
			// on both sides counts as equal.
			if (!object.Equals(this.banner, o.banner)) equals = false;
			return equals;
		}
	}

	public class Banner {
		public string click { get; set; }
		public string height { get; set; }
		public string impressioni { get; set; }
		public string nome { get; set; }
		public string path { get; set; }
		public string tipo { get; set; }
		public string url { get; set; }
		public string width { get; set; }

		/// <summary>
		/// impressioni and width are not compared, so banners that differ only in those fields are
		/// equal.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not Banner)
				return false;
			bool equals = true;
			Banner o = (Banner)obj;
			if (this.click != o.click) equals = false;
			if (this.height != o.height) equals = false;
			if (this.nome != o.nome) equals = false;
			if (this.path != o.path) equals = false;
			if (this.tipo != o.tipo) equals = false;
			if (this.url != o.url) equals = false;
			return equals;
		}
	}

	public class HomePageTextElement : IHomePageElement {
		public string id_elemento { get; set; }
		public string num_righe { get; set; }
		public string tipo { get; set; }
		public string titolo { get; set; }
		public string testo { get; set; }

		/// <summary>
		/// Compares the interface fields plus title and text with ordinal string equality.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not HomePageTextElement)
				return false;
			bool equals = true;
			HomePageTextElement o = (HomePageTextElement)obj;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.num_righe != o.num_righe) equals = false;
			if (this.tipo != o.tipo) equals = false;
			if (this.titolo != o.titolo) equals = false;
			if (this.testo != o.testo) equals = false;
			return equals;
		}
	}
}
