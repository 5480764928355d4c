/*
 * A header whose XAML holds a RoundedView, OuterFrame, with content inside it. BorderColor maps to
 * the frame's MainColor, and BorderWidth maps to its CirclePadding. Whenever the frame's width
 * changes by more than one unit, the container's height and row height are set to that width, so
 * the rounded area stays square.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Widgets
{
    public partial class RoundedViewHeader : ContentView
    {
        /// <summary>
        /// The last width applied as a height; 0 until the first size change.
        /// </summary>
        double _savedHeight = 0;

        public Color BorderColor
        {
            get
            {
                return OuterFrame.MainColor;
            }
            set
            {
                OuterFrame.MainColor = value;
            }
        }

        public View InnerContent
        {
            get
            {
                return ViewContent.Content;
            }
            set
            {
                ViewContent.Content = value;
            }
        }

        public Thickness BorderWidth
        {
            get
            {
                return OuterFrame.CirclePadding;
            }
            set
            {
                OuterFrame.CirclePadding = value;
            }
        }

        public RoundedViewHeader()
        {
            InitializeComponent();

            OuterFrame.SizeChanged += (sender, e) => {

                // Changes of one unit or less are ignored. With 100 saved, a width of 100.6
                // changes nothing, while 102 sets both heights to 102.
                if(Math.Abs(_savedHeight - OuterFrame.Width) > 1)
                {
                    GridContainer.HeightRequest = OuterFrame.Width;
                    RoundViewRow.Height = OuterFrame.Width;
                    _savedHeight = OuterFrame.Width;
                }
            };
        }
    }
}
