/*
 * Describes one answer option to a question, with a display string and a Selected flag that
 * notifies bound views when it changes.
 */
using System;
using System.ComponentModel;
namespace Prometheus.Core.Entities {
	public class Answer : INotifyPropertyChanged {
		public string id { get; set; }
		public string id_domanda { get; set; }
		public string id_risposta { get; set; }
		public string id_domanda_succ { get; set; }
		public string libera { get; set; }
		public string numero_risposte { get; set; }
		public string ordine { get; set; }
		public double perc { get; set; }
		public string testo { get; set; }

		/// <summary>
		/// Appends the answer count in brackets: testo "Yes" with numero_risposte "4" gives "Yes
		/// (4)".
		/// </summary>
		public string FormattedText {
			get {
				return testo + " (" + numero_risposte + ")";
			}
		}

		public EventHandler Appearing { get; set; }
		bool _selected { get; set; }
		public bool Selected {
			get { return this._selected; }
			// PropertyChanged is raised on every set, even when the value is unchanged.
			set {
				this._selected = value;
				if (this.PropertyChanged != null)
					this.PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;

	}
}
