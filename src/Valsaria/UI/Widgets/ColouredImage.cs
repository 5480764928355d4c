/*
 * Image with a bindable tint colour, imageColor, that is stored in ImageColorProperty and set to
 * Black by the constructor.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ColouredImage : Image
    {
        public ColouredImage()
        {
            imageColor = Color.Black;
        }


        #region ImageColorProperty
        public static readonly BindableProperty ImageColorProperty = BindableProperty.Create("imageColor", typeof(Color), typeof(ColouredImage), default(Color), BindingMode.TwoWay);
        private Color _imageColor { get; set; }


        public Color imageColor
        {
            get { return (Color)GetValue(ImageColorProperty); }
            // Only this setter raises the new PropertyChanged, which hides the inherited event, so
            // it reaches only subscribers that hold a ColouredImage-typed reference.
            set
            { SetValue(ImageColorProperty, value); 
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("imageColor"));
            }
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
