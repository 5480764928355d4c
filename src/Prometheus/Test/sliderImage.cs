/*
 * Slider item that holds an image, an author, a sentence and a link; setting the sentence also
 * fills a shortened preview.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prometheus.Test
{
    public class sliderImage : BindableObject
    {
        public string Immagine { get; set; }
        public string Autore { get; set; }

        private string _frase { get; set; }
        public string Frase {
            get
            {
                return _frase;
            }
            set
            {
                _frase = value;
                // A value of 150 or more characters keeps its first 150 and gets "..." added, so a
                // 200-character sentence gives a 153-character preview. Shorter or null values are
                // copied unchanged.
                if (value != null && value.Length >= 150)
                    ShortSentence = value.Substring(0, 150) + "...";
                else
                    ShortSentence = value;
            }
        }

        public string ShortSentence { get; private set; } 
        public string Url { get; set; }
    }
}
