/*
 * Holds a list of Entities.User records in utenti.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class CommunityUserListHttpResponse:HttpResponse
    {
        public List<Entities.User> utenti { get; set; }
    }
}
