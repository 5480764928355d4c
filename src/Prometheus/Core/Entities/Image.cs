/*
 * Holds one image record as mapped from JSON by Newtonsoft.Json, and defines value equality over
 * its position, name, path, preview, visibility and caption fields.
 */
using System;

using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class Image : IFile
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("numero")]
        public int Index { get; set; }

        [JsonProperty("file")]
        public String Name { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }

        [JsonProperty("path")]
        public String RelativePath { get; set; }

        [JsonProperty("foto")]
        public String AbsolutePath { get; set; }

        [JsonProperty("preview")]
        public String Preview { get; set; }

        [JsonProperty("previewBig")]
        public String BigPreview { get; set; }

        [JsonProperty("previewMini")]
        public String MiniPreview { get; set; }

        [JsonProperty("show")]
        public Boolean ToShow { get; set; }

        [JsonProperty("didascalia")]
        public String Caption { get; set; }

        [JsonProperty("immagine")]
        public String FullImagePath { get; set; }


        /// <summary>
        /// Returns false for null or any non-Image object; otherwise two images are equal when
        /// their hash codes match, so records that differ only in Id or Size compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Image others))
                return false;
            return GetHashCode() == others.GetHashCode();
        }

        /// <summary>
        /// Folds Index, Name, every path and preview string, ToShow and Caption into
        /// System.HashCode, so a change to any of them changes the result that Equals relies on.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Index);
            hash.Add(Name);
            hash.Add(RelativePath);
            hash.Add(AbsolutePath);
            hash.Add(Preview);
            hash.Add(BigPreview);
            hash.Add(MiniPreview);
            hash.Add(ToShow);
            hash.Add(Caption);
            hash.Add(FullImagePath);
            return hash.ToHashCode();
        }
    }
}
