/*
 * Rebuilds ElementsContainer each time the binding context changes to an InfoPopup. It adds a
 * centred label for each "text" element and an aspect-fit image for each "image" element, in list
 * order.
 */
using Prometheus.Core.Entities;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Popups.InfoVersionPopUp.Core
{
    public partial class InfoVersionPopUpPage : ContentView
    {
        public InfoVersionPopUpPage()
        {
            InitializeComponent();
            BindingContextChanged += (sender, e) =>
            {
                // A binding context that is not an InfoPopup leaves the current children as they
                // are.
                if (BindingContext is InfoPopup)
                {
                    // The container is cleared before the null-or-empty check, so an InfoPopup
                    // without elements leaves it empty rather than showing stale content.
                    ElementsContainer.Children.Clear();
                    InfoPopup infoPopup = (InfoPopup)BindingContext;

                    if (infoPopup.elementi == null || infoPopup.elementi.Count == 0)
                        return;

                    foreach (InfoPopupElement element in infoPopup.elementi)
                    {
                        switch (element.type)
                        {
                            // Type strings are matched exactly and are case-sensitive. Any other
                            // type is skipped without an error.
                            case "text":
                                // text_color is expected without a leading '#', since one is
                                // prepended. For example "FF0000" becomes "#FF0000". The font is
                                // chosen per platform, and on other platforms it is null, which
                                // leaves the default font.
                                var textElement = new Label
                                {
                                    Text = element.text,
                                    TextColor = Color.FromHex("#"+element.text_color),
                                    FontFamily = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? "Poppins-Regular" : Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };
                                ElementsContainer.Children.Add(textElement);
                                break;
                            case "image":
                                var imageElement = new Xamarin.Forms.Image
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Aspect = Aspect.AspectFit,
                                    Source = element.image,
                                    VerticalOptions = LayoutOptions.FillAndExpand
                                };
                                ElementsContainer.Children.Add(imageElement);
                                break;
                        }
                    }
                }
            };
        }
    }
}
