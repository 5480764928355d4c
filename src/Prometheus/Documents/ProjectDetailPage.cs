/*
 * Lists one project folder, or the documents of every folder, built from the user data already
 * held in Configs.UserData. LoadView runs once in the constructor, so cached data shows at once.
 * The first appearance then reloads the user data and LoadView rebuilds the rows. The rows mix
 * three kinds of item: the folder card, category headers and documents. A nested template selector
 * picks the cell for each by its type. Tapping a document opens its file outside the app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Prometheus.Documents.Core;
using Prometheus.UI.Widgets;
using Valsaria.UI.Pages;
using Xamarin.Forms;

namespace Prometheus.Documents
{
    /// <summary>
    /// A project folder of the user data: its card (chat and upload buttons), then each document
    /// category followed by its documents. Without a folder id it lists the documents of every
    /// folder. Refresh reloads the user data from the server.
    /// </summary>
    public class ProjectDetailPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Null means every folder: no card and no title, only categories and documents.
        /// </summary>
        readonly string _idProgetto;
        readonly ListView listView;
        bool _loaded;

        public ProjectDetailPage(string idProgetto)
        {
            _idProgetto = idProgetto;

            listView = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new RowTemplateSelector()
            };
            listView.ItemTapped += (sender, e) =>
            {
                listView.SelectedItem = null;
                if (e.Item is Documento doc)
                {
                    // The PDF address is used when present; otherwise the file address.
                    var url = string.IsNullOrWhiteSpace(doc.document_pdf) ? doc.file : doc.document_pdf;
                    Device.OpenUri(new Uri(url));
                }
            };
            InnerContent = listView;

            LoadView();
            DidAppear += (sender, e) =>
            {
                if (_loaded)
                    return;
                _loaded = true;
                Refresh();
            };
        }

        public void Refresh()
        {
            IsLoading = true;
            // The data handed to the callback is not used directly; LoadView reads
            // Configs.UserData again.
            Prometheus.LoadUserData(data =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoading = false;
                    LoadView();
                });
            }, e =>
            {
                Device.BeginInvokeOnMainThread(() => IsLoading = false);
                Prometheus.DisplayUnknownError(e);
            });
        }

        void LoadView()
        {
            var cartelle = global::Prometheus.Core.Configs.UserData?.progetti_cartelle ?? new List<ProgettiCartelle>();
            var rows = new List<object>();
            // With an id, only the folder whose id matches exactly; with none, every folder.
            foreach (var progetto in cartelle.Where(p => _idProgetto == null || p.id == _idProgetto))
            {
                // Folders and categories get a reference back to this page, which their cells can
                // use.
                progetto.project_page = this;
                // The card row and the title come only from the matching folder; if several
                // folders match, the last one sets the title.
                if (_idProgetto != null)
                {
                    Title = progetto.cartella;
                    rows.Add(progetto);
                }
                if (progetto.categorie == null)
                    continue;
                foreach (var categoria in progetto.categorie)
                {
                    categoria.project_page = this;
                    // A category takes its upload setting from its folder.
                    categoria.AbilitaCaricaFoto = progetto.AbilitaCaricaFoto;
                    rows.Add(categoria);
                    // Rows follow the folder's order: card, then category 1 and its documents,
                    // then category 2 and its documents, and so on.
                    if (categoria.documenti != null)
                        rows.AddRange(categoria.documenti);
                }
            }
            listView.ItemsSource = rows;
        }

        class RowTemplateSelector : DataTemplateSelector
        {
            readonly DataTemplate projectTemplate = new DataTemplate(typeof(ProjectDetailCell));
            readonly DataTemplate documentTemplate = new DataTemplate(typeof(DocumentCell));
            readonly DataTemplate categoryTemplate = new DataTemplate(() =>
            {
                var label = new PLabelBold { FontSize = 17, TextColor = Color.White };
                label.SetBinding(Label.TextProperty, "titolo");
                return new ViewCell { View = new StackLayout { Padding = 10, BackgroundColor = Color.FromHex("#333333"), Children = { label } } };
            });

            /// <summary>
            /// Picks the cell by type: a folder gets the card, a Documento gets the document cell,
            /// and anything else gets a category header bound to titolo.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                if (item is ProgettiCartelle)
                    return projectTemplate;
                return item is Documento ? documentTemplate : categoryTemplate;
            }
        }
    }
}
