/*
 * Describes a file for the IFile interface from Italian JSON keys. It keeps both an absolute path
 * and a relative percorso, reads Index from indice and holds Size as a double.
 */
using System;
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
	public class Document : IFile
	{
		[JsonProperty("path")]
		public string AbsolutePath { get; set; }
		[JsonProperty("indice")]
		public int Index { get; set; }
		[JsonProperty("file")]
		public string Name { get; set; }
		[JsonProperty("preview")]
		public string Preview { get; set; }
		[JsonProperty("percorso")]
		public string RelativePath { get; set; }
		[JsonProperty("size")]
		public double Size { get; set; }
		[JsonProperty("titolo")]
		public string Title { get; set; }

	}
}
