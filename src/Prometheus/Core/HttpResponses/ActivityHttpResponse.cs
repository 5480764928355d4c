/*
 * Response payload with an activity read from the JSON key "activity", plus a list of home page
 * blocks and a list of site gallery elements.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities; 
using Valsaria.Utils; 
using Xamarin.Forms;

namespace Prometheus.Core.HttpResponses
{
    public class ActivityHttpResponse : HttpResponse
    {

        [Newtonsoft.Json.JsonProperty("activity")] 
        public Entities.Activity Activity { get; set; }
        public List<IHomePageElement> blocchi { get; set; }
        public List<GallerySiteElement> galleria_sito { get; set; }

    }
}
