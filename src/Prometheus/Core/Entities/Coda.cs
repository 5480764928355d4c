/*
 * Flat Coda record whose fields all match JSON keys by name. Every field is a string, so any value
 * that looks numeric or flag-like must be parsed or compared as text by the caller.
 */
using Newtonsoft.Json;
using Prometheus.Core.HttpResponses;
using Valsaria.Utils;

namespace Prometheus.Core.Entities
{
    public class Coda
    {
        public string id { get; set; }
        public string numero { get; set; }
        public string in_coda { get; set; }
        public string in_gestione { get; set; }
        public string tuo_turno { get; set; }
        public string gestito { get; set; }
        public string ok_avviso_tuoturno { get; set; }
        public string data_gestione { get; set; }
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
    }
}
