/*
 * Renderer for a GradientView that copies its start and end colors when the element is attached.
 * It then paints a vertical linear gradient across the whole canvas during DispatchDraw.
 */
using System;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Paint = Android.Graphics.Paint;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;

namespace Prometheus.Droid
{
    public class GradientViewRenderer : VisualElementRenderer<ContentView>
    {
        /// <summary>
        /// Set only in OnElementChanged; DispatchDraw reads whatever values were stored there.
        /// </summary>
        private Xamarin.Forms.Color StartColor { get; set; }
        private Xamarin.Forms.Color EndColor { get; set; }

        public GradientViewRenderer(Context context) : base(context)
        {
        }


        protected override void DispatchDraw(Canvas canvas)
        {
            // Children are drawn, the gradient then covers the full canvas, and the second base
            // call redraws the children on top of it.
            base.DispatchDraw(canvas);
            var startColorAndroid = StartColor.ToAndroid();
            var endColorAndroid = EndColor.ToAndroid();

            // The line runs from the top (y 0) to the bottom (Height) at x 0, so the color changes
            // vertically only.
            var linearGradient = new LinearGradient(0, //Start X Coordinate
                0, //Start Y Coordinate
                0, //End X Coordinate
                Height, //End Y Coordinate
                startColorAndroid, // Start Color
                endColorAndroid, //End Color
                Shader.TileMode.Mirror);

            // Dithering smooths banding between the two colors.
            var paint = new Paint {Dither = true};
            paint.SetShader(linearGradient);
            canvas.DrawPaint(paint);
            base.DispatchDraw(canvas);
        }


        protected override void OnElementChanged(ElementChangedEventArgs<ContentView> e)
        {
            base.OnElementChanged(e);
            // Skips setup when replacing a previous element or when detaching.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            try
            {
                // For a view that is not a GradientView the colors keep their defaults.
                var view = e.NewElement as global::Prometheus.Utils.GradientView;
                if (view != null)
                {
                    StartColor = view.StartColor;
                    EndColor = view.EndColor;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }


}
