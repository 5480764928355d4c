/*
 * Shows one element's title and text in two labels from the XAML layout, and hides either label
 * when its string is null, empty or whitespace.
 */
using FFImageLoading.Forms;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.UtilityPages.Core.Classes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.UtilityPages.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxTitleText : StackLayout
    {
       
        public BoxTitleText(DynamicBlockElement textElement)
        {
            // Must run before the checks below, because the XAML load creates Slogan and
            // DescriptionLabel.
            InitializeComponent();
            if (!string.IsNullOrWhiteSpace(textElement.titolo))
            {
                Slogan.Text = textElement.titolo;
            }
            else
            {
                // A hidden label takes no space in the stack, so no gap is left where an empty one
                // would sit.
                Slogan.IsVisible = false;
            }

            if (!string.IsNullOrWhiteSpace(textElement.testo))
            {
                DescriptionLabel.Text = textElement.testo;
            }
            else
            {
                DescriptionLabel.IsVisible = false;
            }
        }
    }
}
