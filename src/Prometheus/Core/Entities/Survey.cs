/*
 * Holds a survey entry and derives its completion state and a formatted completion date from
 * data_completato.
 */
using System;

namespace Prometheus.Core.Entities
{
    public class Survey
    {
        public string data { get; set; }
        public string data_completato { get; set; }
        public string descrizione { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string ordine { get; set; }
        public string stato { get; set; }
        public string testo { get; set; }
        public bool da_completare { get; set; }


        public bool completato
        {
            get
            {
                // Completion depends only on data_completato being non-blank; da_completare is a
                // separate field and is not consulted here.
                return !string.IsNullOrWhiteSpace(data_completato);
            }
        }


        public string DataCompletamentoParsed
        {
            get
            {
                try
                {
                    // Parses with the current culture and prints the day, full month name and
                    // four-digit year; null or unparseable text gives an empty string.
                    DateTime dt = DateTime.Parse(data_completato);
                    return dt.ToString("dd MMMM yyyy");
                }
                catch
                {
                    return "";
                }
            }
        }

    }
}
