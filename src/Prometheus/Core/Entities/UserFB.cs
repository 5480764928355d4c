/*
 * Extends User with one extra string, token_for_business, filled by property name.
 */
using Prometheus.Core.HttpResponses;
using Newtonsoft.Json;
using Valsaria.Entities;

namespace Prometheus.Core.Entities
{
    public class UserFB : Valsaria.Entities.User
    {
        public string token_for_business { get; set; }
        
    }
}
