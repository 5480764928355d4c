/*
 * Wraps a single date string, giorno, which is set through the constructor.
 */
namespace Prometheus.Core.Entities {
	public class Festivita {
        public Festivita(string date) {
			this.giorno = date;
        }

		public string giorno { get; set; }
	}
}
