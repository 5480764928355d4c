/*
 * Maps a template entry from Italian and lower-case JSON keys to PascalCase properties. Every
 * value, even attivo, base, corporate and plus, is kept as a string, so callers compare text
 * rather than booleans.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
	public class DemoTemplate
	{
		[JsonProperty("attivo")]
		public string Attivo { get; set; }
		[JsonProperty("base")]
		public string Base { get; set; }
		[JsonProperty("corporate")]
		public string Corporate { get; set; }
		[JsonProperty("filename_preview")]
		public string FileNamePreview { get; set; }
		[JsonProperty("full_path")]
		public string FullPath { get; set; }
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("nome")]
		public string Nome { get; set; }
		[JsonProperty("plus")]
		public string Plus { get; set; }
		[JsonProperty("originale")]
		public string Originale { get; set; }
	}
}
