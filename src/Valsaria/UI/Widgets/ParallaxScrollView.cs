/*
 * Scroll view that moves the bindable ParallaxView on every Scrolled event, and on iOS also
 * stretches it.
 */
using Xamarin.Forms;
namespace Valsaria.UI.Widgets
{
    public class ParallaxScrollView : ScrollView
    {
        public static readonly BindableProperty ParallaxViewProperty =
               BindableProperty.Create(
                  propertyName: "ParallaxView",
                  returnType: typeof(View),
                  declaringType: typeof(ParallaxScrollView));
        /// <summary>
        /// ParallaxView's height, read whenever the stored value is zero or less and kept once
        /// positive, so later resizes are ignored.
        /// </summary>
        double height;

        public ParallaxScrollView()
        {
            this.Scrolled += (sender, e) =>
            {
                Parallax();
            };
        }

        public View ParallaxView
        {
            get => (View)GetValue(ParallaxViewProperty);
            set => SetValue(ParallaxViewProperty, value);
        }

        public void Parallax()
        {
            if (ParallaxView == null || Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
                return;

            if (height <= 0)
                height = ParallaxView.Height;

            // Scrolling content down gives a negative offset: ScrollY 100 gives -40, moving the
            // view up 40 at normal scale.
            int scrollOffset = -(int)((float)ScrollY / 2.5f);

            if (scrollOffset < 0)
            {
                ParallaxView.Scale = 1;
                ParallaxView.TranslationY = scrollOffset;
                return;
            }

            // A zero or negative ScrollY (pulled past the top) lands here; on iOS, height 200 and
            // ScrollY -50 give scale 250/200 = 1.25 and TranslationY 25. Other platforms reset
            // scale and translation.
            if (Device.OS == TargetPlatform.iOS)
            {
                double amp = height + (ScrollY * -1);
                ParallaxView.Scale = amp / height;
                ParallaxView.TranslationY = -(ScrollY / 2);
            }
            else
            {
                ParallaxView.Scale = 1;
                ParallaxView.TranslationY = 0;
            }
        }
    }
}
