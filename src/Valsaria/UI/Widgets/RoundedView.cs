/*
 * Draws a rounded, coloured Frame that fills a RelativeLayout. The frame holds InnerView, and its
 * padding is CirclePadding. MainColor paints the frame while the layout's own background turns
 * transparent. On every size change the frame's corner radius becomes half the layout's width, so
 * a square layout shows a circle.
 */
using System;
using Xamarin.Forms;
using static Valsaria.UI.Widgets.Core.Dimension;

namespace Valsaria.UI.Widgets
{
    public class RoundedView : RelativeLayout
    {
        /// <summary>
        /// Created by the constructor; it fills this layout.
        /// </summary>
        Frame frameView { get; set; }

        Color _mainColor;

        public RoundedView()
        {
            frameView = new Frame();
            Children.Add(frameView,
                         null,
                         null,
                         Constraint.RelativeToParent(parent => parent.Width),
                         Constraint.RelativeToParent(parent => parent.Height));
            // The radius is applied only once the layout reports a size, so it follows later
            // resizes too.
            SizeChanged += SetupLayout;
        }

        public Color MainColor
        {
            get
            {
                return _mainColor;
            }
            set
            {
                _mainColor = value;
                // The layout goes transparent so that only the frame shows the colour, including
                // outside its rounded corners.
                BackgroundColor = Color.Transparent;
                frameView.BackgroundColor = value;
            }
        }

        public View InnerView
        {
            get
            {
                return frameView.Content;
            }
            set
            {
                frameView.Content = value;
            }
        }

        public Thickness CirclePadding
        {
            get
            {
                return frameView.Padding;
            }
            set
            {
                frameView.Padding = value;
            }
        }

        private void SetupLayout(object sender, EventArgs e)
        {
            // Only width is used: a width of 60 gives radius 30, whatever the height.
            frameView.CornerRadius = (float)Width / 2;
        }
    }
}
