/*
 * Maps a category from Italian JSON keys to English property names. Because Category is itself an
 * IElement, Children can hold nested categories alongside other elements, forming a tree. No
 * equality override is defined, so instances compare by reference.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Prometheus.Core.Entities {
    public class Category : IElement, IEntity {
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("id_attivita")]
		public string ActivityId { get; set; }
		[JsonProperty("nome")]
		public string Name { get; set; }
		[JsonProperty("descrizione")]
		public string Description { get; set; }
		[JsonProperty("tipo")]
		public string ObjectType { get; set; }
		[JsonProperty("images")]
		public IList<Image> Images { get; set; }
		[JsonProperty("visualizzazione")]
		public string VisualizationType { get; set; }
		[JsonProperty("elementi")]
		public IList<IElement> Children { get; set; }
		[JsonProperty("layout")]
		public string Layout { get; set; }
		[JsonProperty("filtro_avanzato")]
		public string AdvancedFilter { get; set; }
	}
}
