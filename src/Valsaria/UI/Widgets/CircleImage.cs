/*
 * Cached image cropped to a circle by FFImageLoading's CircleTransformation, built once in the
 * constructor with a zero border and BorderColor's initial value.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;

namespace Valsaria.UI.Widgets
{
    public class CircleImage : FFImageLoading.Forms.CachedImage
    {
        /// <summary>
        /// Read only by the constructor, so later assignments leave the transformation unchanged.
        /// </summary>
        public string BorderColor { get; set; } = "#FFFFFF"; 


        public CircleImage()
        {
            int corners = 0;

            Transformations = new List<ITransformation>
            {
              new CircleTransformation(corners,BorderColor)
            };

        }
    }
}
