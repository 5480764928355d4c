// Stand-in of package Xam.Plugin.HtmlLabel (not served here) for the headless host.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    // Headless: the Label keeps its text as HTML, as the plugin's renderers show it.
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }
    }
}
