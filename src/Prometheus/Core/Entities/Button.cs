/*
 * Describes a tappable button. The first five properties map to snake_case JSON keys, while the
 * rest carry no mapping attribute. SpecialAction holds a delegate to run in code, and VenueIndex
 * and VenueName start as empty strings rather than null.
 */
using Newtonsoft.Json;
using System;
namespace Prometheus.Core.Entities {
	public class Button {
		[JsonProperty("text")]
		public string Text { get; set; }
		[JsonProperty("action")]
		public string Action { get; set; }
		[JsonProperty("url")]
		public string Url { get; set; }
		[JsonProperty("prod_id")]
		public string ProdId { get; set; }
		[JsonProperty("cart_id")]
		public string CartId { get; set; }
		public string CategoryId { get; set; }
		public string VenueIndex { get; set; } = "";
		public string VenueName { get; set; } = "";
		public string UniqueUUID { get; set; }

		public Action SpecialAction { get; set; }
	}
}
