/*
 * Outlined button: a single MainColor sets both the border and text colour over a transparent
 * background, and text assigned through its own Text property is shown upper-case. The constructor
 * fixes the sizing and assigns Silver, which differs from the Color.Default default, so the colour
 * handler runs and a new button is outlined from the start.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class BorderedButton : Button
    {

		/// <summary>
		/// Declared with new, so assignments made through a Button-typed reference skip the
		/// upper-casing.
		/// </summary>
		public new string Text
		{
			set
			{
				base.Text = value.ToUpper();
			}
            get => base.Text;
		}
		#region MainColorProperty
		public static readonly BindableProperty MainColorProperty = BindableProperty.Create("MainColor", typeof(Color), typeof(BorderedButton), Color.Default, BindingMode.TwoWay, propertyChanged: HandleMainColorChanged);
        public Color MainColor
        {
            get { return (Color)GetValue(MainColorProperty); }
            set { SetValue(MainColorProperty, value); }
        }


        private static void HandleMainColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var aux = (BorderedButton)bindable;
            var color = (Color)newValue;
            aux.BackgroundColor = Xamarin.Forms.Color.Transparent;
            aux.BorderColor = color;
            aux.TextColor = color;
            aux.OnPropertyChanged(MainColorProperty.PropertyName);
        }
        #endregion

        public BorderedButton()
        {
            BorderRadius = 12;
            BorderWidth = 3;
            FontSize = 17;
            HeightRequest = 50;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            MainColor = Color.Silver;
        }
    }
}
