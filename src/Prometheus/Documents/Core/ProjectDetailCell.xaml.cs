#pragma warning disable RECS0108, RECS0029

using Prometheus.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;
using Valsaria.UI.Pages;

namespace Prometheus.Documents.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectDetailCell : ViewCellSelectionStyleNone
    {
        public ProjectDetailCell()
        {
            InitializeComponent();

            var tapGestureRecognizerCH = new TapGestureRecognizer();
            tapGestureRecognizerCH.Tapped += (s, e) => {

                if (this.BindingContext != null)
                {
                    var objParent = this.BindingContext as global::Prometheus.Core.Entities.ProgettiCartelle;
                    if (objParent != null)
                    {
                        var propagationPage = new global::Prometheus.Documents.Chat.ProjectChatPage(objParent.id);

                        ControllerPage.PushNewPage(propagationPage);
                    }
                }
            };
            this.ChatButton.GestureRecognizers.Add(tapGestureRecognizerCH);

            this.FaChat.Text = "\uf086";

            var tapGestureRecognizerUP = new TapGestureRecognizer();
            tapGestureRecognizerUP.Tapped += (s, e) => {

                if (this.BindingContext != null)
                {
                    var objParent = this.BindingContext as global::Prometheus.Core.Entities.ProgettiCartelle;
                    if (objParent != null)
                    {
                        ApriUpload(objParent);
                    }
                }
            };
            this.UploadButton.GestureRecognizers.Add(tapGestureRecognizerUP);

            this.FaUpload.Text = "\uf093";
        }

        private async void ApriUpload(global::Prometheus.Core.Entities.ProgettiCartelle p)
        {
#if cliente
            var title = "Carica i documenti";
#else
            var title = "Carica le foto";
#endif
            var uploadDocument = new UploadDocument(null, p.id)
            {
                Title = title
            };

            uploadDocument.isModal = true;

            uploadDocument.OnModalClosed += (sender1, e1) =>
            {
                p.project_page.Refresh();
            };

            var nav = new Valsaria.UI.Pages.NavigationPage(uploadDocument)
            {
                BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0],
                BarTextColor = global::Prometheus.Core.Configs.TextColors[0]
            };

            nav.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });
            }));


            await ControllerPage.OpenModalPageAsync(nav);

            ControllerPage.SetCustomControllerPage(nav);
        }
    }
}
