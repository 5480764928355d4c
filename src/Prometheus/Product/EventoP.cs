/*
 * Plain data holder for an event: product, user name and surname, and service date and time, all
 * kept as unparsed strings, plus lists of extra fields and invited users.
 */
using Prometheus.Admin.Reservation;
using Prometheus.Core.Entities;
using System.Collections.Generic;

namespace Prometheus.Product
{
    public class EventoP
    {
        public string prodotto { get; set; }        
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
        public string data_servizio { get; set; }
        public string orario { get; set; }
        public List<MissingField> campi { get; set; }
        public List<ReservationUser> invitati { get; set; }
    }
}
