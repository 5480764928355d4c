/*
 * Holds one gallery item with an optional sentence and author, and derives a shortened sentence
 * for display.
 */
namespace Prometheus.Core.Entities {
	public class GallerySiteElement {
		public string autore { get; set; }
		string _frase { get; set; }
		public string frase {
			get {
				return this._frase;
			}
			// ShortSentence can only change here. A sentence of 150 characters or more keeps its
			// first 150 plus "...", so a 200-character sentence becomes 153 characters. Shorter or
			// null values are copied as they are.
			set {
				this._frase = value;
				if (value != null && value.Length >= 150)
					this.ShortSentence = value.Substring(0, 150) + "...";
				else
					this.ShortSentence = value;
			}
		}
		public string id_elemento { get; set; }
		public string foto { get; set; }
		public string immagine { get; set; }
		public string tipo { get; set; }
    	public string ShortSentence { get; private set; }
		public override bool Equals(object obj) {
			if (obj is not GallerySiteElement)
				return false;
			bool equals = true;
			GallerySiteElement o = (GallerySiteElement)obj;
			if (this.autore != o.autore) equals = false;
			if (this.frase != o.frase) equals = false;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.foto != o.foto) equals = false;
			if (this.immagine != o.immagine) equals = false;
			if (this.tipo != o.tipo) equals = false;
			return equals;
		}
	}
}
