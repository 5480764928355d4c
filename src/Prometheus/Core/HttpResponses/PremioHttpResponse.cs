/*
 * PremioHttpResponse wraps a single PremioCatalogo. PremioCatalogo maps a catalogue entry from
 * JSON and adds read-only display properties derived from its own fields. Those properties read
 * foto, soglia and ritira again on each get, so they reflect the current values without caching
 * anything.
 */
using Prometheus.Core.Entities;
using System.Collections.Generic;
using Valsaria.Utils;
using Newtonsoft.Json;
using Xamarin.Forms;
using Prometheus.Core.Utils;

namespace Prometheus.Core.HttpResponses {
    class PremioHttpResponse : HttpResponse {

        public PremioCatalogo premio { get; set; }
      
    }

    public class PremioCatalogo {
        // "1053","nome":"Test per api","descrizione":"<br>","foto":[],"punti":"100","premio":"0.00","soglia":"10","id_tessera_cliente":"737",
        //"ritira":true,"id_tessera":"12",
        //"quanti":1}
        public string id { get; set; }
        public string nome { get; set; }
        public string descrizione { get; set; }
        public List<Entities.Image> foto { get; set; }
        public string punti { get; set; }
        public string premio { get; set; }
        public string soglia { get; set; }
        public int id_tessera_cliente { get; set; }
        public int id_tessera { get; set; }

        public bool ritira { get; set; }

        public int quanti { get; set; }

        /// <summary>
        /// True only when foto holds at least one image; a null list and an empty list both give
        /// false.
        /// </summary>
        public bool fotoVisible
        {
            get
            {
                if (foto == null || foto.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }


        /// <summary>
        /// Preview of the first image, or an empty string when foto is null or empty. It uses the
        /// same test as fotoVisible, so a visible photo always has a source.
        /// </summary>
        public string fotoSource
        {
            get
            {
                if (foto == null || foto.Count == 0)
                {
                    return "";
                }
                else
                {
                    return foto[0].Preview;
                }
            }
        }

        /// <summary>
        /// Appends " pti" to soglia, so "10" gives "10 pti"; a null or empty soglia gives an empty
        /// string rather than " pti".
        /// </summary>
        public string sogliaLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(soglia))
                {
                    return $"{soglia} pti";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Light green from the hex value when ritira is true, otherwise plain white.
        /// </summary>
        public Color Background
        {
            get
            {
                if(ritira)
                {
                    return Color.FromHex("#efffed");
                }
                else
                {
                    return Color.White;
                }
            }
        }


    }
}
