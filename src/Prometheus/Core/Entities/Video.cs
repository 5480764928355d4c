/*
 * Describes one video entry by its file, path, preview, iframe and ordering fields, and defines
 * value equality over most of them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Prometheus.Core.Entities
{
    public class Video
    {
        /// <summary>
        /// Typed as object, so its shape is not fixed by this class.
        /// </summary>
        public object didascalia { get; set; }

        public string file { get; set; }

        public string filename { get; set; }

        public string full_path { get; set; }

        public string id { get; set; }

        public string id_raccolta { get; set; }

        public string iframe { get; set; }

        public int indice { get; set; }

        public string ordine { get; set; }

        public string path { get; set; }

        public string preview { get; set; }

        public string tipo { get; set; }

        public string titolo { get; set; }

        public string url { get; set; }
        /// <summary>
        /// Compares twelve fields with string or int equality and reports equal only if all of them
        /// match. url and didascalia are ignored, so two entries that differ only there are equal.
        /// Any object that is not a Video, null included, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Video))
            {
                return false;
            }
            bool changes = true;
            var item = (Video)obj;
            if (file != item.file)
                changes = false;
            if (filename != item.filename)
                changes = false;
            if (full_path != item.full_path)
                changes = false;
            if (id != item.id)
                changes = false;
            if (id_raccolta != item.id_raccolta)
                changes = false;
            if (tipo != item.tipo)
                changes = false;
            if (iframe != item.iframe)
                changes = false;
            if (indice != item.indice)
                changes = false;
            if (ordine != item.ordine)
                changes = false;
            if (path != item.path)
                changes = false;
            if (preview != item.preview)
                changes = false;
            if (titolo != item.titolo)
                changes = false;

            return changes;
        }
    }
}
