/*
 * Response for a product map, made of pins, clusters and categories. PinObject binds the JSON keys
 * id, lat, lng and name to its capitalised properties through JsonProperty attributes.
 * ClusterObjet and MapCategoryObject have no such attributes, so their property names themselves
 * are what the JSON mapping sees.
 */
using Prometheus.Core.Entities;
using System.Collections.Generic;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    class ProductMapHttpresponce : HttpResponse {

        public List<PinObject> items { get; set; }
        public List<ClusterObjet> clusters { get; set; }
        public List<MapCategoryObject> categorie { get; set; }
    }

    public class PinObject : IPinObject {
        [Newtonsoft.Json.JsonProperty("id")] 
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("lat")]
        public double Lat { get; set; }

        [Newtonsoft.Json.JsonProperty("lng")]
        public double Lng { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }
    public class ClusterObjet : IClusterObjet {

        public double Lat { get; set; }
        public double Lng { get; set; }
        public string quad_numb { get; set; }
        public int radius { get; set; }
    }
    public class MapCategoryObject 
    {
        public string id { get; set; }
        public string nome { get; set; }
    }

}
