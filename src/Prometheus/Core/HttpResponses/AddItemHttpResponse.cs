/*
 * Response type derived from HttpResponse that bundles item context: a Product, a Negozio, a
 * ProdottoVariante, lists of ReservationUser, ReservationOmbrellone and Immobile, several string
 * identifiers, and boolean flags such as go_to_book and not_available.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Admin.Reservation;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AddItemHttpResponse: HttpResponse
    {
        /// <summary>
        /// prodotto holds the full Product object, while the separate product property is only a
        /// string.
        /// </summary>
        public Entities.Product prodotto { get; set; }
        public Negozio sede { get; set; }
        public string id_var { get; set; }
        public string id_sede { get; set; }
        public string session { get; set; }
        public string data_servizio { get; set; }
        public string product { get; set; }
        /// <summary>
        /// maggiore_eta is a bool here but a string in GetProductHttpResponse, so code reading both
        /// payloads must handle each type on its own.
        /// </summary>
        public bool maggiore_eta { get; set; }
        public int badge { get; set; }
		public ProdottoVariante prodotto_variante { get; set; }
		public List<ReservationUser> operatori { get; set; }
		public List<ReservationOmbrellone> ombrelloni { get; set; }
		public bool go_to_book { get; set; }
		public bool set_preferences { get; set; }
		public bool fix_data_consegna { get; set; }
		public bool not_available { get; set; }
        public List<Immobile> immobili { get; set; }
    }
}
