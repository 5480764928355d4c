/*
 * Strips the native picker's background, margins and padding, and truncates long text at the end.
 * It shows the PPicker's Placeholder as the hint in PlaceholderColor. The hint is reapplied on
 * every property change.
 */
using Android.Text;
using Android.Views;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;

using Prometheus.UI.Widgets;
using Xamarin.Forms;

namespace Prometheus.Droid
{
  public class PPickerRenderer : PickerRenderer
  {
    
    
    public PPickerRenderer(Context context)
      : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
    {
      base.OnElementChanged(e);

      // Styling is applied only on the first attach, when no previous element exists.
      if (e.OldElement == null)
      {
        Control.Background = null;
        // Copies the control's layout parameters with zero margins and applies them to both this
        // renderer and the control.
        ViewGroup.MarginLayoutParams marglayParams =
          new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
        marglayParams.SetMargins(0,0,0,0);
        this.LayoutParameters = marglayParams;
        
        Control.LayoutParameters = marglayParams;

        Control.SetPadding(0,0,0,0);
        Control.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        SetPadding(0,0,0,0);
        if (Element != null)
        {
          // The casts throw if the element is not a PPicker.
          Control.Hint = ((PPicker) Element).Placeholder;
          Control.SetHintTextColor(((PPicker) Element).PlaceholderColor.ToAndroid());
        }

     
      }
    }
    
  
    
    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);
      // Reapplies the hint on any property change, not just Placeholder.
      if (Element != null)
      {
        Control.Hint = ((PPicker) Element).Placeholder;
        Control.SetHintTextColor(((PPicker) Element).PlaceholderColor.ToAndroid());
      }
    }
  }
}
