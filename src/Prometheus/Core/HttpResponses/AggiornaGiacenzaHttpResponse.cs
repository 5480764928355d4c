/*
 * Declares three nested payload shapes. AggiornaGiacenzaHttpResponse derives from HttpResponse and
 * carries a variant, reservation lists, FasciaOraria slots and a list of Periodi. Each Periodi
 * nests its own photos and Ospite list, and each Ospite carries its document photos. Counts such
 * as n_notti and n_eventi, and most flags, are typed as strings, so callers parse or compare them
 * as text.
 */
using System.Collections.Generic;
using Prometheus.Admin.Reservation;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AggiornaGiacenzaHttpResponse : HttpResponse
    {
        public ProdottoVariante prodotto_variante { get; set; }
        public List<ReservationOmbrellone> ombrelloni { get; set; }
        public List<ReservationUser> operatori { get; set; }
        public List<FasciaOraria> fasce_orarie { get; set; }
        public List<Periodi> periodi { get; set; }
        public string n_notti { get; set; }
        public string n_eventi { get; set; }
    }

    /// <summary>
    /// Period record in which dates, counts and flags such as pagato or can_checkin are all
    /// strings; check is the only bool.
    /// </summary>
    public class Periodi
    {
        public string id { get; set; }
        public string dal { get; set; }
        public string al { get; set; }
        public string tipo { get; set; }
        public string n_notti { get; set; }
        public string pulizie { get; set; }
        public string can_pulizie { get; set; }
        public string checkin { get; set; }
        public string can_checkin { get; set; }
        public string checkout { get; set; }
        public string can_checkout { get; set; }
        public string note { get; set; }
        public string not_consider { get; set; }
        public string pagato { get; set; }
        public bool check { get; set; }        
        /// <summary>
        /// foto and ospiti are not initialised here and stay null when the payload leaves them out,
        /// so iterate them only after a null check.
        /// </summary>
        public List<Image> foto { get; set; }
        public List<Ospite> ospiti { get; set; }
    }

    /// <summary>
    /// Guest record made only of strings, plus foto_documento, a list of Image that stays null
    /// unless it is set.
    /// </summary>
    public class Ospite
    {
        public string id { get; set; }
        public string id_periodo { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string dob { get; set; }
        public string sesso { get; set; }
        public string nazionalita { get; set; }
        public string tipo_documento { get; set; }
        public string n_documento { get; set; }
        public string rilasciato_da { get; set; }
        public List<Image> foto_documento { get; set; }
    }
}
