/*
 * Banner and wheel payload carrying BannerImage winners, Wheel entries, a float spin duration,
 * play identifiers and a play_again flag.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class BannerHttpResponse : HttpResponse
    {
        public string advertise { get; set; }
        public List<BannerImage> winners { get; set; }
        public List<Wheel> wheels { get; set; }
        public float wheel_spind_duration { get; set; }
        public string id_giocata { get; set; }
        public string id_instant_win { get; set; }
        public bool play_again { get; set; }
        /// <summary>
        /// giocate_restanti is text, not a number, so parse it before any arithmetic.
        /// </summary>
        public string giocate_restanti { get; set; }
    }
}
