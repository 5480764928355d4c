/*
 * Flat record of one contract row with upper-case field names. Dates, prices and quantities such
 * as QTA_INIZIALE, QTA_EVASA and QTA_RESIDUA are all held as strings, so any arithmetic or date
 * comparison must parse them first.
 */
namespace Prometheus.Core.Entities
{
    public class JALVOVIAContratti
    {
        public string CLIENTE { get; set; }

        public string CONTO_CLIENTE { get; set; }

        public string DATA_FINE { get; set; }

        public string DATA_INIZIO { get; set; }

        public string MATERIALE { get; set; }

        public string NOTE { get; set; }

        public string NUMERO_CONTRATTO { get; set; }

        public string PARTITA_IVA { get; set; }

        public string PREZZO { get; set; }

        public string QTA_EVASA { get; set; }

        public string QTA_INIZIALE { get; set; }

        public string QTA_RESIDUA { get; set; }

        public string TIPO_CONTRATTO { get; set; }

        public string VALORE_RESIDUO { get; set; }
    }
}
