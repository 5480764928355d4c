/*
 * Holds a weekday string and two time strings, dal and al; the constructor sets only the day.
 */
using System;
namespace Prometheus.Core.Entities
{
    public class OpeningClosing
    {
        public String giorno_settimana { get; set; }
        public String dal { get; set; }
        public String al { get; set; }

        public OpeningClosing(String giorno)
        {
            giorno_settimana = giorno;
        }
    }
}
