/*
 * A Button with an extra nullable string Tag property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public class TaggedButton : Button, ITaggedButton

    {
        public string? Tag { get; set; }
    }
}
