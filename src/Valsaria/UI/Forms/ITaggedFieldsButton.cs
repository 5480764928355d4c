/*
 * A button that holds the field views it works on and a settable clicked handler.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Forms
{
    public interface ITaggedFieldsButton
    {
        System.Collections.Generic.IList<View> TaggedFields { get; set; }

        System.EventHandler<Valsaria.EventsArgs.FieldsButtonClickedEventArgs> TaggedFieldsButtonClicked { get; set; }
    }
}
