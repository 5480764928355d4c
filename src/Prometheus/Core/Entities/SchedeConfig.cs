/*
 * Plain settings record with two title and text pairs, a placeholder, two booleans and two Int32
 * fields. Without JsonProperty attributes, Json.NET matches these property names to JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class SchedeConfig
    {
        public string titolo_1 { get; set; }
        public string titolo_2 { get; set; }
        public string testo_1 { get; set; }
        public string testo_2 { get; set; }
        public string placeholder { get; set; }
        public bool is_visible { get; set; }
        public bool login_required { get; set; }
        public Int32 visibilita { get; set; }
        public Int32 mode { get; set; }
    }
}
