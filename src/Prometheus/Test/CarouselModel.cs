/*
 * Holds one carousel entry as an image source string and a caption; the constructor sets both
 * through the properties, whose setters store the value as given, with no checks or change
 * notification.
 */
using Valsaria;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI;
using Prometheus.UI.Lotteria;
using Prometheus.UI.InstantWin;
using Prometheus.FirstTheme.Product;

namespace Prometheus.Test
{
    public class CarouselModel
    {
        private string _image;
        private string _text;
        /// <summary>
        /// Either argument may be null; it is stored as it is, and only the getters read it back.
        /// </summary>
        public CarouselModel(string imagestr, string text)
        {
            this.Image = imagestr;
            this.Text = text;
        }


        public string Image
        {
            get { return _image; }
            set
            {
               
                    _image = value;
               

            }
        }

        public string Text
        {
            get { return _text; }
            set
            {

                _text = value;


            }
        }
    }
}
