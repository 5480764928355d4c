/*
 * Hosts a SignaturePadView for a DrowPad and lets shared code read the drawing back. On the first
 * element change it builds the pad with a 3-unit black stroke and takes the caption and clear
 * label from the element's Title and CancelText. It also stores itself in the element's renderer
 * field. Shared code then calls GetImageByteArray through IDrowPad to receive the drawing as PNG
 * bytes.
 */
using Android.Graphics;
using Android.Views;
using Xamarin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;
using Valsaria.UI.Widgets.Core;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(DrowPad), typeof(Valsaria.Droid.Renderers.DrowPadRenderer))]

namespace Valsaria.Droid.Renderers
{
    public class DrowPadRenderer : ViewRenderer<DrowPad, SignaturePadView>, IDrowPad
    {
        DrowPad FormsView { get; set; }

        public DrowPadRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DrowPad> e)
        {
            base.OnElementChanged(e);

            // Guarded by Control, so the pad is built once; later element changes keep the first
            // element's text and renderer link.
            if (Control == null)
            {
                FormsView = e.NewElement;
                var signaturePad = new SignaturePadView(Context)
                {
                    StrokeWidth = 3,
                    StrokeColor = Color.Black,
                    CaptionText = FormsView.Title,
                    ClearLabelText = FormsView.CancelText
                };
                // Gives the element the IDrowPad it uses to request the image.
                e.NewElement.renderer = this;
                SetNativeControl(signaturePad);
            }
        }

        /// <summary>
        /// Returns null when there is no native pad or GetImage returns no image; otherwise returns
        /// the image encoded as PNG bytes.
        /// </summary>
        public byte[] GetImageByteArray()
        {
            if (Control != null)
            {
                var image = Control.GetImage();
                if (image != null)
                {
                    byte[] bitmapData;
                    using (var stream = new System.IO.MemoryStream())
                    {
                        // PNG is lossless, so the quality argument 0 is ignored and no detail is
                        // lost.
                        image.Compress(Bitmap.CompressFormat.Png, 0, stream);
                        bitmapData = stream.ToArray();
                    }
                    return bitmapData;
                }
                else
                    return null;
            }
            else return null;
        }
    }
}
