/*
 * Represents a gallery that can hold videos and nested galleries, serving as both a page element
 * and a home-page element. GetPreviewImage walks down through first entries to find a preview
 * image. Equals compares the scalar fields plus the ordered video list, item by item, through
 * Video.Equals.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Prometheus.Core.Entities
{
    public class VideoGallery : IPageElement, IHomePageElement
    {
        public string id { get; set; }

        public string id_attivita { get; set; }

        public string ordine { get; set; }

        public string titolo { get; set; }

        public List<VideoGallery> videoGallery { get; set; }

        public List<Video> video { get; set; }

        public string testo { get; set; }
        public string testo_pulito { get; set; }

        public string tipo { get; set; }

        public string visualizza_titolo { get; set; }

        public string id_elemento { get; set; }

        public string num_righe { get; set; }

        /// <summary>
        /// Prefers the first video's preview. Only when video is null or empty does it recurse, and
        /// then only into the first nested gallery, never later ones. For example, with no videos,
        /// a first child holding nothing and a second child with videos, the result is null.
        /// </summary>
        public static string GetPreviewImage(VideoGallery gallery)
        {
            if (gallery.video != null && gallery.video.Count > 0)
            {
                return gallery.video[0].preview;
            }
            else if (gallery.videoGallery != null && gallery.videoGallery.Count > 0)
            {
                return GetPreviewImage(gallery.videoGallery[0]);
            }

            return null;
        }       

        public override bool Equals(object obj)
        {
            if (!(obj is VideoGallery))
            {
                return false;
            }

            bool changes = true;
            VideoGallery item = (VideoGallery)obj;
            if (this.id != item.id)
                changes = false;
            if (this.id_attivita != item.id_attivita)
                changes = false;
            if (this.ordine != item.ordine)
                changes = false;
            if (this.titolo != item.titolo)
                changes = false;
            if (this.testo != item.testo)
                changes = false;
            if (this.testo_pulito !=item.testo_pulito)
                changes = false;
            if (this.tipo != item.tipo)
                changes = false;
            if (this.visualizza_titolo != item.visualizza_titolo)
                changes = false;
            if (this.id_elemento !=item.id_elemento)
                changes = false;
            if (this.num_righe != item.num_righe)
                changes = false;

            // When both lists are present, the galleries are equal only with the same count and
            // pairwise-equal items in the same order, so a reordered list is unequal.
            if(this.video != null && item.video != null)
            {
                if (this.video.Count != item.video.Count)
                    changes = false;
                else
                {
                    for (var i = 0; i < this.video.Count; i++)
                    {
                        if (!this.video[i].Equals(item.video[i]))
                            changes = false;
                    }
                }
            }         
            else
            {
                // Exactly one null list makes the galleries unequal, including null versus an
                // empty list; both null counts as equal. The nested videoGallery list takes no
                // part in the comparison.
                if (this.video != null || item.video != null)
                    changes = false;
            }

            return changes;

        }
    }
}
