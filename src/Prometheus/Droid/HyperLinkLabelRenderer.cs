/*
 * Replaces the label's native view with a TextView whose auto-link mask makes web addresses,
 * emails, phone numbers and map addresses tappable. Text, text color, link color and font size are
 * taken from the HyperLinkLabel.
 */
using Android.Content;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using Prometheus.Admin.Core;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Text.Util.Linkify;
using Color = Android.Graphics.Color;

namespace Prometheus.Droid
{
  public class HyperLinkLabelRenderer : LabelRenderer
  {
    private Context _context { get; set; }

    public HyperLinkLabelRenderer(Context context) : base(context)
    {
      _context = context;
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
    {
      base.OnElementChanged(e);

      // The direct cast throws for a label that is not a HyperLinkLabel; null occurs when
      // detaching and returns early.
      var hyperLinkLabel = (HyperLinkLabel) Element;

      if (hyperLinkLabel == null)
      {
        return;
      }

      var txtView = new TextView(_context)
      {
        LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
          ViewGroup.LayoutParams.WrapContent)
      };
      
      txtView.SetTextColor(hyperLinkLabel.TextColor.ToAndroid());
      txtView.SetLinkTextColor(hyperLinkLabel.HyperLinkColor.ToAndroid());

      txtView.AutoLinkMask = MatchOptions.All;
      txtView.Text = hyperLinkLabel.Text;
      // FontSize is applied as device-independent pixels.
      txtView.SetTextSize(ComplexUnitType.Dip, (float)hyperLinkLabel.FontSize); 
      // Replaces the native view created by the base label renderer with this TextView.
      SetNativeControl(txtView); 
      
    }
  }
}
