using Xamarin.Forms;

namespace Prometheus.Utils
{
    /// <summary>
    /// A ContentView painted with a vertical gradient from StartColor (top) to EndColor (bottom)
    /// by its platform renderer.
    /// </summary>
    public class GradientView : ContentView
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientView), Color.Default);
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientView), Color.Default);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }
    }
}
