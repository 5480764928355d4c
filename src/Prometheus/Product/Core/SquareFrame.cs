using Xamarin.Forms;

namespace Prometheus.Product.Core
{
    /// <summary>
    /// Transparent frame whose border is drawn in StrokeColor, used as the QR scanner's target.
    /// </summary>
    public class SquareFrame : Frame
    {
        public Color StrokeColor
        {
            get => BorderColor;
            set => BorderColor = value;
        }

        public SquareFrame()
        {
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            CornerRadius = 0;
        }
    }
}
