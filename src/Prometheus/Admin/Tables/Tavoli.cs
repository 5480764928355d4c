using System.Collections.Generic;
using Valsaria.Utils;

namespace Prometheus.Admin.Tables
{
    public class Tavoli
    {
        public string id { get; set; }
        public string numero { get; set; }
        public string id_attivita { get; set; }
        public string nome_attivita { get; set; }
        public string sessione_tavolo { get; set; }
        public int PeopleNumber { get; set; }

        public string CellTitle
        {
            get { return "Tavolo n° " + numero; }
        }
    }

    /// <summary>
    /// Reply of api_user_tavolo.php: the table the customer checked in to, plus the password and
    /// logo the check-in popup needs.
    /// </summary>
    public class UserTavoliHttpResponse : HttpResponse
    {
        public Tavoli tavolo { get; set; }
        public string password { get; set; }
        public string logo { get; set; }
    }

    public class TavoliHttpResponse : HttpResponse
    {
        public List<Tavoli> tavoli { get; set; }
    }
}
