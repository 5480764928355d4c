/*
 * Builds a titled field for a customer record that shows either a list of attached files or, when
 * there are none, a plain text value. Each file becomes a tappable row with an 80x80 preview and
 * its name: images open a gallery over all images of the field, other files open in a browser on
 * Android or in a modal web page elsewhere.
 */
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.User;
using Prometheus.Media;
using Prometheus.Navigation;
using Prometheus.UtilityPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Prometheus.Admin.Customers.Core
{	
	public partial class IscrittiCampoView : ContentView
	{
        /// <summary>
        /// titleBgHex is parsed with Color.FromHex and paints only the title bar.
        /// </summary>
        public IscrittiCampoView (string title, string val, IList<ElencoFiles> files = null, string titleBgHex = "#c6c6c6")
		{
			InitializeComponent ();
            TitleContainer.BackgroundColor = Color.FromHex(titleBgHex);
            LoadView(title, val, files);

        }

        private void LoadView(string title, string val, IList<ElencoFiles> files)
        {
            // title must not be null, since ToUpper is called on it.
            Title.Text = title.ToUpper();
            if (files!=null && files.Count > 0)
            {
                // Clears earlier rows so only this call's files are shown.
                DocumentiStk.Children.Clear();
                DocumentiStk.IsVisible = true;

                // listafoto is shared by every image tap handler; since taps happen after the
                // loop, each handler sees the full list of the field's images.
                List<global::Prometheus.Core.Entities.Image> listafoto = new List<global::Prometheus.Core.Entities.Image>();
                // Counts images only, so each photo's Index equals its position in listafoto and
                // the gallery opens on the tapped picture.
                int index = 0;

                foreach (var item in files)
                {
                    string nome = item.valore;
                    // The preview falls back to document_doc; an image uses the file itself and a
                    // PDF uses document_pdf, while a null mime type keeps the fallback and takes
                    // the non-image path below.
                    string anteprima = item.document_doc;
                    if (item.myme_type!=null && item.myme_type.Contains("image"))
                    {
                        anteprima = item.file;
                    } else if (item.myme_type !=null && item.myme_type.Contains("pdf"))
                    {
                        anteprima = item.document_pdf;
                    }

                    StackLayout ani = new StackLayout { Padding = new Thickness(0) };

                    Xamarin.Forms.Image anteprimaImg = new Xamarin.Forms.Image() { Source = anteprima, WidthRequest = 80, HeightRequest = 80, HorizontalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFill };
                    Label nomeFileLabel = new Label() { FontSize = 14, Text = nome, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, Margin = 10, TextColor= Color.FromHex("#333333") };
                    if (item.myme_type!=null && item.myme_type.Contains("image"))
                    {

                        global::Prometheus.Core.Entities.Image foto = new global::Prometheus.Core.Entities.Image
                        {
                            AbsolutePath = anteprima,
                            Preview = anteprima,
                            Caption = nome,
                            Index = index
                        };
                        listafoto.Add(foto);
                        index++;

                        var click = new TapGestureRecognizer();
                        click.Tapped += async (sender1, args) =>
                        {
                            Prometheus.AppIsLoading = true;
                            Page image_view = Valsaria.UI.Themes.Instantiator.GetThemedPage<global::Prometheus.Media.GalleryPage>(listafoto, foto.Index);
                            await ControllerPage.OpenModalPage(image_view);
                        };

                        click.NumberOfTapsRequired = 1;
                        ani.GestureRecognizers.Add(click);
                    } else
                    {
                        // Built once per non-image file, even on Android where the tap opens the
                        // browser instead.
                        WebViewPage wv = new WebViewPage(item.valore, item.file, false, false, false);
                        wv.Title = item.valore;
                        wv.isModal = true;

                        var nav = new Valsaria.UI.Pages.NavigationPage(wv)
                        {
                            BarBackgroundColor = Configs.MainColors[0],
                            BarTextColor = Configs.TextColors[0],


                        };
                        // The close item undoes SetCustomControllerPage before closing the modal,
                        // both on the main thread.
                        nav.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                        {

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ControllerPage.ResetCustomControllerPage();
                                ControllerPage.CloseModalPage();
                            });

                        }));

                        var click = new TapGestureRecognizer();
                        click.Tapped += async (sender1, args) =>
                        {
                            if(Device.RuntimePlatform == Device.Android)
                            {
                                // The browser task is discarded, so the tap handler does not wait
                                // for it.
                                _ = Browser.OpenAsync(item.file);
                            }
                            else 
                            {
                                // nav is registered as the custom controller page only after the
                                // modal has opened.
                                await ControllerPage.OpenModalPageAsync(nav);
                                ControllerPage.SetCustomControllerPage(nav);
                            }



                        };

                        click.NumberOfTapsRequired = 1;
                        ani.GestureRecognizers.Add(click);
                    }


                    ani.Children.Add(anteprimaImg);
                    ani.Children.Add(nomeFileLabel);
                    DocumentiStk.Children.Add(ani);

                }
            } else
            {
                // The value label is shown only when there are no files.
                ValStk.IsVisible = true;
                Val.Text = val;
            }
        }
	}
}
