/*
 * Defines a blog article and a home-page element that groups articles, each with field-by-field
 * equality. The article derives two display titles from titolo whenever that property is set, so
 * ShortTitle and MediumTitle stay in step only through that setter. Assigning them directly
 * replaces them until the next title change. Article equality includes the author through
 * object.Equals, which reaches Admin.Equals. The home element compares its articles through
 * article equality.
 */
using System;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
	public class BlogArticles {
		public string anteprima { get; set; }
		public string data_inserimento { get; set; }
		public string data_modifica { get; set; }
		public string id { get; set; }
		public string id_attivita { get; set; }
		public string id_categoria { get; set; }
		public string id_insert { get; set; }
		public IList<Image> immagini { get; set; }
		public bool in_evidenza { get; set; }
		public string lingua_pubblicazione_google { get; set; }
		public string nome { get; set; }
		public string stato_pubblicazione_google { get; set; }
		public string testo { get; set; }
		string _titolo { get; set; }
		public string titolo {
			get {
				return this._titolo;
			}
			// ShortTitle is cut at 30 characters and MediumTitle at 50, with MediumTitle also
			// upper-cased. A 40-character title gives a ShortTitle of its first 30 characters plus
			// "..." and a MediumTitle of all 40 characters in upper case. A null title leaves both
			// null. Upper-casing follows the current culture.
			set {
				this._titolo = value;

				if (value != null && value.Length >= 30)
					this.ShortTitle = value.Substring(0, 30) + "...";
				else
					this.ShortTitle = value;
				if (value != null && value.Length >= 50)
					this.MediumTitle = (value.Substring(0, 50) + "...").ToUpper();
				else
					this.MediumTitle = value?.ToUpper();
			}
		}
		public string nome_categoria { get; set; }
		public Admin utente { get; set; }
		public string ShortTitle { get; set; }
		public string MediumTitle { get; set; }

		/// <summary>
		/// Compares the scalar fields and the author, then immagini pairwise by position. The
		/// derived titles are not compared, since both follow from titolo.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not BlogArticles)
				return false;
			bool equals = true;
			BlogArticles o = (BlogArticles)obj;
			if (this.anteprima != o.anteprima) equals = false;
			if (this.data_inserimento != o.data_inserimento) equals = false;
			if (this.data_modifica != o.data_modifica) equals = false;
			if (this.id != o.id) equals = false;
			if (this.id_attivita != o.id_attivita) equals = false;
			if (this.id_categoria != o.id_categoria) equals = false;
			if (this.id_insert != o.id_insert) equals = false;
			if (this.in_evidenza != o.in_evidenza) equals = false;
			if (this.lingua_pubblicazione_google != o.lingua_pubblicazione_google) equals = false;
			if (this.nome != o.nome) equals = false;
			if (this.stato_pubblicazione_google != o.stato_pubblicazione_google) equals = false;
			if (this.testo != o.testo) equals = false;
			if (this.titolo != o.titolo) equals = false;
			if (this.nome_categoria != o.nome_categoria) equals = false;
			// object.Equals lets a null author on either side compare without throwing, and null
			// on both sides counts as equal.
			if (!object.Equals(this.utente, o.utente)) equals = false;
			if (this.immagini != null && o.immagini != null) {
				if (this.immagini.Count != o.immagini.Count) equals = false;
				else {
					for(int i = 0; i< this.immagini.Count; i++) {
						if (!this.immagini[i].Equals(o.immagini[i])) 
							equals = false;
					}
				}
			} else if (this.immagini != null && o.immagini == null || this.immagini == null && o.immagini != null)
				equals = false;
			return equals;
		}
	}

	public class BlogHomePageElement : IHomePageElement {
		public List<BlogArticles> blog_articoli { get; set; }
		public string nome_categoria { get; set; }
		public string id_elemento { get; set; }
		public string num_righe { get; set; }
		public string tipo { get; set; }

		/// <summary>
		/// Checks the category name and the home-page fields, then the articles in order with
		/// BlogArticles.Equals. Two null lists are equal, and exactly one null list is not.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is not BlogHomePageElement)
				return false;
			bool equals = true;
			BlogHomePageElement o = (BlogHomePageElement)obj;
			if (this.nome_categoria != o.nome_categoria) equals = false;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.num_righe != o.num_righe) equals = false;
			if (this.tipo != o.tipo) equals = false;
			if (this.blog_articoli != null && o.blog_articoli != null) {
				if (this.blog_articoli.Count != o.blog_articoli.Count) equals = false;
				else {
					for (int i = 0; i < this.blog_articoli.Count; i++) {
						if (!this.blog_articoli[i].Equals(o.blog_articoli[i]))
							equals = false;
					}
				}
			} else if (this.blog_articoli != null && o.blog_articoli == null || this.blog_articoli == null && o.blog_articoli != null)
				equals = false;
			return equals;
		}
	}
}
