/*
 * Hosts a SignaturePadView for a PDrowPad, taking its caption and clear-button text from the
 * element. The renderer registers itself on the element, so shared code can call GetImageByteArray
 * and receive the drawing as PNG bytes.
 */
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Prometheus.FirstTheme.User.Core;
using Xamarin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace Prometheus.Droid
{
  public class PDrowPadRenderer : ViewRenderer<PDrowPad, SignaturePadView>, Valsaria.UI.Widgets.Core.IDrowPad
  {
    /// <summary>
    /// Kept from the first attach, when the pad is created.
    /// </summary>
    PDrowPad FormsView{ get; set; }
    public PDrowPadRenderer(Android.Content.Context context) : base(context)
    {
      
    }

    protected override void OnElementChanged(ElementChangedEventArgs<PDrowPad> e)
    {
      base.OnElementChanged(e);

      // The pad is created only once; later element changes reuse it and keep the first element's
      // caption texts.
      if (Control == null && e.NewElement != null)
      {
        FormsView = e.NewElement;
        var p = new SignaturePadView(Context)
        {
          StrokeWidth = 3f,
          StrokeColor = Color.Black,
          CaptionText = FormsView.Title,
          ClearLabelText = FormsView.CancelText
        };

        // Set before SetNativeControl so the element can reach GetImageByteArray.
        e.NewElement.renderer = this;
       SetNativeControl(p);
      }
    }

    /// <summary>
    /// Returns null when no pad exists yet or the pad yields no bitmap.
    /// </summary>
    public byte[] GetImageByteArray()
    {
      if(Control != null)
      {
        Bitmap bitmap = Control.GetImage();
        if(bitmap != null)
        {
          using(MemoryStream stream = new MemoryStream())
          {
            // PNG is lossless, so the quality argument 0 is ignored.
            bitmap.Compress(Bitmap.CompressFormat.Png,  0, stream);
            return stream.ToArray();
          }
        }
        else
        {
          return null;
        }
      }
      else
      {
        return null;
      }
    }
    
    
  }

}
