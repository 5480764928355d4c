/*
 * Renders a Label's text as HTML in a native TextView with clickable links. The TextView is
 * created on first use by either the element-change or the property-change path, with
 * LinkMovementMethod so links respond to taps. The text is parsed and applied on attach and
 * whenever Text or Width changes, provided the text is not blank. The element's TextColor and the
 * HtmlLabel's LinkColor are applied along with it.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;

[assembly: ExportRenderer(typeof(HtmlLabel), typeof(HtmlLabelRenderer))]
namespace Valsaria.Droid.Renderers
{
    class HtmlLabelRenderer : ViewRenderer<Label, TextView>
    {
        /// <summary>
        /// Kept from the constructor and handed to a new image getter on every SetText.
        /// </summary>
        Context _currentContext { get; set; }
        public HtmlLabelRenderer(Context context) : base(context)
        {
            _currentContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                SetNativeControl(new TextView(Context));
                Control.Clickable = true;
                // Without LinkMovementMethod the link spans would show but not respond to taps.
                Control.MovementMethod = LinkMovementMethod.Instance;
                Control.TextChanged += Control_TextChanged;
            }

            // Blank or whitespace-only text is skipped, so the view keeps whatever it showed
            // before.
            if (Element != null && !string.IsNullOrWhiteSpace(Element.Text))
            {
                SetText();

            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control == null)
            {
                SetNativeControl(new TextView(Context));
                Control.Clickable = true;
                Control.MovementMethod = LinkMovementMethod.Instance;
                Control.TextChanged += Control_TextChanged;
            }

            // A Width change reapplies the same text, so the spans are rebuilt after a resize.
            if ((e.PropertyName == Label.TextProperty.PropertyName && Element != null && !string.IsNullOrWhiteSpace(Element.Text)) || (e.PropertyName == "Width" && Element != null && !string.IsNullOrWhiteSpace(Element.Text)))
            {
                SetText();
            }

        }

        private async void Control_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {

        }
        private void SetText()
        {
            // Images in the markup are requested through HttpImageGetter, and the null tag handler
            // leaves unknown tags to Html's default handling. The Spannable buffer lets the link
            // spans receive clicks.
            Control?.SetText(Html.FromHtml(Element.Text, new Utils.HttpImageGetter(_currentContext), null), TextView.BufferType.Spannable);
            Control?.SetTextColor(Element.TextColor.ToAndroid());
            // Element is cast to HtmlLabel, so this renderer works only with HtmlLabel elements.
            Control?.SetLinkTextColor(((HtmlLabel)Element).LinkColor.ToAndroid());
        }
    }
}
