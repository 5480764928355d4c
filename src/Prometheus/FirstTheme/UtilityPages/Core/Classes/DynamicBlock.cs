/*
 * Plain data holders: a block has a template string and an ordered element list, and each element
 * carries tipo, titolo, testo and images.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Prometheus.FirstTheme.UtilityPages.Core.Classes
{
        public class DynamicBlock
        {
            public string tpl { get; set; }
            /// <summary>
            /// Must be non-null when passed to BoxPresentazioneApp.
            /// </summary>
            public List<DynamicBlockElement> elementi { get; set; }
        }

        public class DynamicBlockElement
        {
            public string tipo { get; set; }
            public string titolo { get; set; }
            public string testo { get; set; }

            public List<global::Prometheus.Core.Entities.Image> images { get; set; }
        }
   
}
