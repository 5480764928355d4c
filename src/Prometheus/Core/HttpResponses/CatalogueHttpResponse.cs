/*
 * Holds a catalogue view. Its categories are typed by the IElement interface, so items can be any
 * implementing type. It also carries a description, title, layout, field filters and search
 * categories, plus two bools that stay false when their keys are missing.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class CatalogueHttpResponse : HttpResponse
    {
        [JsonProperty("categories")]
        public List<IElement> Categories { get; set; }
        [JsonProperty("category_description")]
        public string catDescription { get; set; }
        [JsonProperty("view_title")]
        public string viewTitle { get; set; }
        [JsonProperty("layout")]
        public string Layout { get; set; }
        [JsonProperty("campi")]
        public List<MissingField> FieldFilter { get; set; }
        [JsonProperty("search_categories")]
        public List<Category> SearchCategories { get; set; }
        [JsonProperty("has_price")]
        public bool HasPrice { get; set; }
        [JsonProperty("has_code")]
        public bool HasCode { get; set; }

    }

}
