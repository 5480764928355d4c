/*
 * Describes a content page element with string fields and an image list, and overrides Equals;
 * PageContainer's equality and its IndexOf lookup both go through it.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class Pagina : IPageElement
    {
        public String filename { get; set; }
        public String id { get; set; }
        public String id_categoria { get; set; }
        public List<Image> images { get; set; }
        public String keywords { get; set; }
        public String ordine { get; set; }
        public String testo { get; set; }
        public String tipo { get; set; }
        public String visualizza_titolo { get; set; }
        public String titolo { get; set; }

        /// <summary>
        /// Compares every string field except tipo and visualizza_titolo, then the images by
        /// position; a difference in count makes the pages unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Pagina page))
                return false;
            var equal = true;
            Pagina others = page;
            if (filename != others.filename)
                equal = false;
            if (id != others.id)
                equal = false;
            if (id_categoria != others.id_categoria)
                equal = false;
            if (keywords != others.keywords)
                equal = false;
            if (ordine != others.ordine)
                equal = false;
            if (testo != others.testo)
                equal = false;
            if (titolo != others.titolo)
                equal = false;
            if (images != null && others.images != null)
            {
                if (images.Count != others.images.Count)
                    equal = false;
                else
                {
                    // Images are compared with Image.Equals, which ignores Id and Size.
                    for (var i = 0; i < images.Count; i++)
                    {
                        if (!images[i].Equals(others.images[i]))
                            equal = false;
                    }
                }
            }
            return equal;
        }
    }
}
