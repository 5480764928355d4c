/*
 * Home-page element with only the three interface fields, equal to another of its type when
 * id_elemento, num_righe and tipo all match.
 */
namespace Prometheus.Core.Entities {
	public class GenericHomePageElement : IHomePageElement {
		public string id_elemento { get; set; }
		public string num_righe { get; set; }
		public string tipo { get; set; }

		public override bool Equals(object obj) {
			if (obj is not GenericHomePageElement)
				return false;
			bool equals = true;
			GenericHomePageElement o = (GenericHomePageElement)obj;
			if (this.id_elemento != o.id_elemento) equals = false;
			if (this.num_righe != o.num_righe) equals = false;
			if (this.tipo != o.tipo) equals = false;
			return equals;
		}
	}
}
