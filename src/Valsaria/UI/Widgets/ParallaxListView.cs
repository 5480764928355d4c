/*
 * ExtendedListView that reacts to its own Scrolled event by scaling a header view, ParallaxView,
 * when the list is pulled past its top on iOS. In every other case the header is kept at scale 1
 * with no offset, and on UWP or with no ParallaxView it is left untouched.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ParallaxListView : ExtendedListView
    {
        public View ParallaxView { get; set; }

        public ParallaxListView() : base()
        {
            Initialize();
        }

        public ParallaxListView(ListViewCachingStrategy strategy, bool cellSelectionEnabled = true)
            : base(strategy, cellSelectionEnabled)
        {
            Initialize();
        }

        private double viewHeight;

        private void Initialize()
        {
            Scrolled += (sender, e) =>
            {
                Parallax((float)e.ScrollY);
            };
        }

        public void Parallax(float ScrollY)
        {
            if (ParallaxView == null || Device.RuntimePlatform == Device.UWP)
                return;

            // Height is read on each call until it is positive and then kept, so later size
            // changes are not picked up.
            if (viewHeight <= 0)
                viewHeight = ParallaxView.Height;

            // Any ScrollY of 4.5 or more makes this negative and resets the view. Smaller values,
            // including negative overscroll, reach the scaling branch; between 0 and 4.5 the ratio
            // is at most 1, so the scale stays 1.
            var translation = -(int)(ScrollY / 4.5f);

            if (translation < 0)
            {
                ParallaxView.Scale = 1;
                ParallaxView.TranslationY = 0;
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Example: with viewHeight 200 and ScrollY -20 this gives 240 and a ratio of
                    // 1.2, so the view scales to 1.2 and TranslationY becomes -20.
                    var HeightVariation = viewHeight + (ScrollY * (-2));
                    var ratio = HeightVariation / viewHeight;

                    ParallaxView.Scale = ratio > 1 ? ratio : 1;
                    ParallaxView.TranslationY = ratio > 1 ? ScrollY / 1 : 0;
                }
                else
                {
                    ParallaxView.Scale = 1;
                    ParallaxView.TranslationY = 0;
                }
            }


        }
    }
}
