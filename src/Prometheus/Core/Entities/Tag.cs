/*
 * Defines Tag, a record whose properties map to JSON keys through Newtonsoft attributes, with
 * value-based equality over all its fields and its image list. Layout has no attribute, so
 * Newtonsoft reads and writes it under its own property name.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class Tag : IElement, IEntity
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("nome")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("testo")]
        public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty("images")]
        public IList<Image> Images { get; set; }
        [Newtonsoft.Json.JsonProperty("tipo")]
        public string ObjectType { get; set; }
        [Newtonsoft.Json.JsonProperty("id_attivita")]
        public string ActivityId { get; set; }
        public string Layout { get; set; }
        /// <summary>
        /// Checks every field even after a mismatch, then compares Images by count and position.
        /// Two null lists match, a null list never matches an empty one, and the same images in a
        /// different order do not match, since each element goes through Image.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Tag))
            {
                return false;
            }
            var ret = true;
            var tmp = (Tag)obj;
            if (Id != tmp.Id) { ret = false; }
            if (Name != tmp.Name) { ret = false; }
            if (Description != tmp.Description) { ret = false; }
            if (ObjectType != tmp.ObjectType) { ret = false; }
            if (ActivityId != tmp.ActivityId) { ret = false; }
            if (Layout != tmp.Layout) { ret = false; }
            if (Images != null && tmp.Images != null)
            {
                if (Images.Count != tmp.Images.Count)
                {
                    ret = false;
                }
                else
                {
                    for (var i = 0; i < Images.Count; i++)
                    {
                        if (!Images[i].Equals(tmp.Images[i]))
                        {
                            ret = false;
                        }
                    }
                }
            }
            else if (Images != null || tmp.Images != null)
            {
                ret = false;
            }
            return ret;
        }
    }
}
