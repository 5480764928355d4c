/*
 * Holds a request record with its products, status strings and per-status counts, and derives
 * display values from them: a formatted date, Italian item and status labels, visibility flags, an
 * icon name per status and a paid flag. Each count, such as rifiutate or evase, drives both a
 * visibility flag and a singular or plural label.
 */
using System;
using System.Collections.ObjectModel;


using Xamarin.Forms;

using Valsaria.Utils;

namespace Prometheus.Core.Entities
{
    public class Prenotazione
    {
        public String testo_tipologia { get; set; } = "";

        public String archiviato { get; set; }
        public String data_inserimento { get; set; }
        public String data_modifica { get; set; }
        public String data_richiesta { get; set; }
        public String id { get; set; }
        public String id_attivita { get; set; }
        public String id_iscritto { get; set; }
        public String id_room { get; set; }
        public Sede current_sede { get; set; }
        public String indice_sede { get; set; }
        public String last_insert { get; set; }
        public String last_modified { get; set; }
        public String note { get; set; }
        public String notifica { get; set; }
        public ObservableCollection<ProdottiPrenotazione> prodotti_prenotazione { get; set; }
        public String stato { get; set; }
        public String tipologia { get; set; }
        public String sede { get; set; }
        public long count_prodotti { get; set; }

        /// <summary>
        /// Parses data_richiesta with the current culture and formats it as day, month name, year,
        /// then hour and minutes. A null or unparsable value makes DateTime.Parse throw, which
        /// yields the localized "NoDate" text with its first letter capitalized.
        /// </summary>
        public String FormattedRequestDate
        {
            get
            {
                try
                {
                    var date = DateTime.Parse(data_richiesta);
                    return date.ToString("d MMMM yyyy - H:mm");
                }
                catch
                {
                    return Valsaria.Resources.Strings.Get("NoDate").CapitalizeFirst();
                }
            }
        }
        /// <summary>
        /// A count of 0 gives "Nessun articolo" and 1 gives "1 articolo"; any other value uses the
        /// plural, so 3 gives "3 articoli".
        /// </summary>
        public String label_articoli => count_prodotti == 1 ? count_prodotti.ToString() + " articolo" :
            count_prodotti == 0 ? "Nessun articolo" : count_prodotti.ToString() + " articoli";
        public Color TitleBackGroundColor => Configs.MainColors[0];
        public String stato_completo { get; set; }
        public String LabelStato => stato_completo != null ? stato.CapitalizeFirst() : "";
        /// <summary>
        /// The per-status boxes show only while stato_completo is null or blank; NotstatiBoxVisible
        /// is always the opposite.
        /// </summary>
        public Boolean statiBoxVisible => String.IsNullOrWhiteSpace(stato_completo);
        public Boolean NotstatiBoxVisible => !statiBoxVisible;
        public String stato_globale { get; set; }

        /// <summary>
        /// Maps the four known stato_globale values to capitalized text; null or any other value
        /// gives an empty string.
        /// </summary>
        public String StatoGlobale => stato_globale switch
        {
            "rifiutato" => "Rifiutato",
            "evaso" => "Evaso",
            "accettato" => "Accettato",
            "inviato" => "Inviato",
            _ => "",
        };

        public Int32 rifiutate { get; set; }
        public Boolean rifiutateVisible => rifiutate > 0;
        /// <summary>
        /// Counts above 1 take the plural and 0 or 1 the singular, so 0 gives "0 rifiutato"; the
        /// three labels below follow the same rule, and each visibility flag needs a count above
        /// zero.
        /// </summary>
        public String LabelRifiutate => rifiutate > 1 ? rifiutate.ToString() + " rifiutati" : rifiutate.ToString() + " rifiutato";
        public Int32 evase { get; set; }
        public Boolean evaseVisible => evase > 0;
        public String LabelEvase => evase > 1 ? evase.ToString() + " evasi" : evase.ToString() + " evaso";
        public Int32 accettate { get; set; }
        public Boolean accettateVisible => accettate > 0;
        public String LabelAccettate => accettate > 1 ? accettate.ToString() + " accettati" : accettate.ToString() + " accettato";
        public Int32 inviate { get; set; }
        public Boolean inviateVisible => inviate > 0;
        public String LabelInviate => inviate > 1 ? inviate.ToString() + " inviati" : inviate.ToString() + " inviato";



        /// <summary>
        /// Chooses the icon from stato, with clessBig.png for null or any unlisted value.
        /// </summary>
        public String ImageSource => stato switch
        {
            "rifiutato" => "delBig.png",
            "evaso" => "checkBig.png",
            "accettato" => "calCheckBig.png",
            "inviato" => "paperplaneBig.png",
            "cancellato" => "trashBig.png",
            _ => "clessBig.png",
        };
        public String prezzo { get; set; }
        public String iva { get; set; }
        public String totale { get; set; }
        public String pagato { get; set; }

        /// <summary>
        /// True only when pagato is exactly "1".
        /// </summary>
        public Boolean Paid => pagato == "1";
    }
}
