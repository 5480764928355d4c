/*
 * Holds one media record mapped from JSON by Newtonsoft.Json; the JSON key "path" fills
 * AbsolutePath, while "percorso" fills RelativePath.
 */
using System;

using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class Media : IFile
    {
        [JsonProperty("indice")]
        public int Index { get; set; }

        [JsonProperty("file")]
        public String Name { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }

        [JsonProperty("percorso")]
        public String RelativePath { get; set; }

        [JsonProperty("path")]
        public String AbsolutePath { get; set; }

        [JsonProperty("preview")]
        public String Preview { get; set; }

        [JsonProperty("titolo")]
        public String Title { get; set; }

        [JsonProperty("tipo")]
        public String Type { get; set; }

        [JsonProperty("iframe")]
        public String iFrame { get; set; }
    }
}
