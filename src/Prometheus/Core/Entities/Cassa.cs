/*
 * Data classes for a register: a Cassa holds a list of CassaApertura entries, and each of those
 * holds a list of CassaAperturaUtente. Cassa.aperta is a bool but CassaApertura.aperta is an
 * Int32, so the two JSON values need different types.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.HttpResponses;
using Valsaria.Utils;

namespace Prometheus.Core.Entities
{
    public class Cassa
    {
        public string id { get; set; }
        public string cassa { get; set; }
        public bool aperta { get; set; }
        public List<CassaApertura> aperture { get; set; }

    }

    public class CassaApertura
    {
        public string id_reparto { get; set; }
        public string reparto { get; set; }
        public string id_utente { get; set; }
        public string utente { get; set; }
        public string data_apertura { get; set; }
        public string data_chiusura { get; set; }
        public Int32 aperta { get; set; }
        public List<CassaAperturaUtente> utenti { get; set; }
    }

    public class CassaAperturaUtente
    {
        public string id_utente { get; set; }
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
    }
}
