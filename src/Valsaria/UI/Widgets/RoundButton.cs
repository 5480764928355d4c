/*
 * A Button styled as an outlined pill. MainColor sets the border and text colour over a
 * transparent background, text is upper-cased, and the corner radius is reset to half the height
 * on every size change. The constructor sets defaults: a border width of 1, font size 15, height
 * 50, fill-and-expand horizontally, and silver.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class RoundButton : Xamarin.Forms.Button
    {
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // The value must not be null; "send" is stored as "SEND".
                base.Text = value.ToUpper();
            }
        }

        public static readonly BindableProperty MainColorProperty =
            BindableProperty.Create(propertyName: "MainColor",
            returnType: typeof(Color),
            declaringType: typeof(RoundButton),
            defaultValue: Color.Default,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: HandleMainColorChanged);


        public Color MainColor
        {
            set { SetValue(MainColorProperty, value); }
            get { return (Color)GetValue(MainColorProperty); }
        }

        static void HandleMainColorChanged(BindableObject bindable, Object oldValue, object newValue)

        {
            RoundButton btn = (RoundButton)bindable;
            Color color = (Color)newValue;
            btn.BackgroundColor = Color.Transparent;
            btn.BorderColor = color;
            btn.TextColor = color;
            btn.OnPropertyChanged(MainColorProperty.PropertyName);
        }

        public RoundButton()
        {


            BorderWidth = 1;
            FontSize = 15;
            HeightRequest = 50;
            HorizontalOptions = LayoutOptions.FillAndExpand;


            // Silver differs from the Color.Default default, so the change callback runs and
            // applies the border and text colour during construction.
            MainColor = Xamarin.Forms.Color.Silver;

            SizeChanged += (sender, e) => {
                // A height of 50 gives radius 25; a height of 45 gives (int)22.5 = 22.
                CornerRadius = (int)(this.Height / 2);
            };
        }
    }
}
