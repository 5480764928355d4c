/*
 * Tints a ColouredImage's file-based source with its imageColor and paints its BackgroundColor as
 * the native view's background, redoing both on every property change of the element.
 */
using Android.Content;
using System.ComponentModel;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Prometheus.Droid.UI.Widgets;

namespace Prometheus.Droid.UI.Widgets
{
    public class ColouredImageRenderer : ImageRenderer
    {
        public ColouredImage XamarinImage { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

                // These casts assume a ColouredImage with a FileImageSource; a different source
                // type makes the source cast throw, and nothing here catches it.
                XamarinImage = (ColouredImage)sender;
            if (Control != null)
            {
                if (XamarinImage.Source != null && !string.IsNullOrWhiteSpace(((FileImageSource)XamarinImage.Source).File))
                {

                    // Load the image 
                    var file = ((FileImageSource)XamarinImage.Source).File;
                    var imgFromDrawable = ResourceManager.GetDrawable(this.Resources, file);
                    // Tint it
                    var filter =
                        new Android.Graphics.LightingColorFilter(Android.Graphics.Color.Black, (XamarinImage).imageColor.ToAndroid());
                    // This is slow, but not usually horrible:
                    imgFromDrawable.SetColorFilter(filter);
                    Control.SetImageDrawable(imgFromDrawable);
                }
                // The background is rebuilt even when the source has no file, so a change of
                // colour alone still repaints the view.
                var backgroundGradient = new Android.Graphics.Drawables.GradientDrawable();
                backgroundGradient.SetColor(XamarinImage.BackgroundColor.ToAndroid());
               
                Control.SetBackgroundDrawable(backgroundGradient);
                Control.RequestLayout();
            }
        }
    }
}
