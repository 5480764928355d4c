/*
 * Shows the details of one catalogue prize, loaded from api_premi.php using the card id, prize id
 * and voucher given to the constructor. The first DidAppear calls Refresh, which passes
 * LoadRequest a callback that stores the returned prize in IlPremio and then calls LoadView, so
 * the view is only built once IlPremio is set. LoadView fills the title, photo grid, description,
 * and the threshold, points and collect button. ConfirmCollect opens a collect popup; when it is
 * dismissed with Changed true, the parent list is flagged and the prize is reloaded.
 */
using System;
using System.Collections.Generic;

using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Popups;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.FirstTheme.Product
{
	public partial class PremioPage : LoadingPage, IRefreshablePage
	{
        /// <summary>
        /// Keeps the request to the first DidAppear only, so the page is not reloaded each time it
        /// reappears.
        /// </summary>
        private bool _loaded = false;

        public global::Prometheus.Core.HttpResponses.PremioCatalogo IlPremio { get; set; }
        public bool isModal { get; set; }
        public EventHandler OnModalClosed { get; set; }

        public string idPremio { get; set; }
        public string idTessera { get; set; }
        public string Buono { get; set; }

        /// <summary>
        /// Read when the collect popup is dismissed: if true, the parent list page is flagged and
        /// this page reloads.
        /// </summary>
        public bool Changed { get; set; }
        public PremioListPage ParentPage { get; set; }

        /// <summary>
        /// Only stores the identifiers; no request is made until the page first appears.
        /// </summary>
        public PremioPage(string id_tessera, string id_premio, string buono, PremioListPage parentpage = null)
        {
            InitializeComponent();
            
            idPremio = id_premio;
            Buono = buono;
            idTessera = id_tessera;
            ParentPage = parentpage;

            this.DidAppear += (object sender, EventArgs e) => {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
            };
        }

        public void Refresh()
        {
            Refresh(true);
        }

        /// <summary>
        /// ShowLoader only controls the loading indicator; a successful response always replaces
        /// IlPremio and rebuilds the view.
        /// </summary>
        public void Refresh(bool ShowLoader)
        {

            System.Action<PremioHttpResponse> callBack = (PremioHttpResponse response) => 
            {
                IlPremio = response.premio;
                LoadView();
            };
            

            LoadRequest(callBack, ShowLoader);
        }

        private void LoadRequest(System.Action<PremioHttpResponse> completionCallBack = null, bool showLoader = true)
        {

            IsLoading = showLoader;

            // Query parameters for the get_premio action, identifying the prize, the voucher and
            // the loyalty card.
            var dictionary = new Dictionary<string, string>();
            dictionary["action"] = "get_premio";
            dictionary["id_premio"] = idPremio;
            dictionary["buono"] = Buono;
            dictionary["id_tessera"] = idTessera;

            var helper = new HttpHelper();
            helper.Get<PremioHttpResponse>("api_premi.php", dictionary, null, true);
            helper.OnResult += async (object sender, EventArgs e) => {
                var ev = (Valsaria.Utils.HttpHelperEventArgs<PremioHttpResponse>)e;
                var response = ev.response;
                // Success equal to 1 runs the callback; any other value shows response.Error in an
                // alert and leaves IlPremio unchanged. On success the loader is cleared only after
                // the callback, so it stays visible while the view is built.
                if (response.Success == 1)
                {
                    completionCallBack?.Invoke(response);
                    IsLoading = false;
                }
                else
                {
                    IsLoading = false;
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error", null), response.Error, Valsaria.Resources.Strings.Get("Close", null), Valsaria.Utils.AlertKind.Error);
                }
            };

            // On a transport or parsing exception the callback is not run and the page keeps
            // whatever it showed before.
            helper.OnError += async (object sender, Exception e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };

        }

        private void LoadView()
        {

            titoloPremio.Text = IlPremio.nome;


            #region FOTO

            // With no photos, FotoStk is neither cleared nor changed.
            if (IlPremio.foto != null && IlPremio.foto.Count > 0)
            {

                FotoStk.Children.Clear();
                FotoStk.IsVisible = true;

                var row = 0;
                var column = 0;

                Grid grid = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    ColumnSpacing = 10,
                    Padding = new Thickness(10)
                };

                // Column widths are 3:1 for one photo and 3:3:1 for two or more, where the last
                // narrow column is left empty.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                if (IlPremio.foto.Count > 1)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                foreach (global::Prometheus.Core.Entities.Image image in IlPremio.foto)
                {
                    
                    // Two images per row: with three photos they go to (column 0, row 0), (1, 0),
                    // then column reaches 2, a row is added and the third goes to (0, 1).
                    if (column > 1)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                        row += 1;
                        column = 0;
                    }

                    Xamarin.Forms.Image item = new Xamarin.Forms.Image
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                        Source = image.Preview,
                        BackgroundColor = Color.Gray,
                    };

                    TapGestureRecognizer tap = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                    };

                    tap.Tapped += async (object sender, EventArgs args) => {
                        // Every thumbnail opens the gallery with the whole foto list, not just the
                        // tapped image.
                        var galleryPage = Instantiator.GetThemedPage<global::Prometheus.Media.GalleryPage>(IlPremio.foto);
                        await ControllerPage.OpenModalPage(galleryPage);
                    };

                    item.GestureRecognizers.Add(tap);

                    grid.Children.Add(item, column, row);
                    column += 1;
                }

                FotoStk.Children.Add(grid);

            }
            #endregion

            #region DESCRIZIONE

            descrizionePremio.Text = IlPremio.descrizione;

            #endregion

            #region COSTI E DATE

            // With an empty soglia none of the cost labels are touched and CollectButton keeps its
            // current visibility.
            if (!String.IsNullOrEmpty(IlPremio.soglia))
            {

                tuoCon.IsVisible = true;
                tuoCon.Text = "tuo con";

                sogliaPremio.IsVisible = true;
                sogliaPremio.Text = IlPremio.soglia + " punti";
                
                // Owned points and the collect button are only set when the prize comes with a
                // card id above zero.
                if (IlPremio.id_tessera_cliente > 0)
                {
                    mieiPunti.IsVisible = true;
                    mieiPunti.Text = "hai " + IlPremio.punti + " punti";

                    if (IlPremio.ritira)
                    {
                        
                        CollectButton.IsVisible = true;
                        CollectButton.Text = "Ritira il Premio";
                        
                    }
                    else
                    {
                        
                        // Hidden explicitly so that a reload after collecting removes a button
                        // that an earlier load had shown.
                        CollectButton.IsVisible = false;
                    
                    }
                }
            }
            #endregion
        }

        void ConfirmCollect(object sender, EventArgs e)
        {

            // Built from the loaded prize, so this needs IlPremio to be set by a finished load.
            var canc = new CollectPrize(this, IlPremio.id, IlPremio.premio, IlPremio.quanti, IlPremio.nome, IlPremio.descrizione);
            IPopup popup = canc.GetThemedPopup();
            // The popup is registered as non-blocking with the application, which must implement
            // IPopupHelper or the cast throws.
            popup.isBlocking = false;
            ((IPopupHelper)Xamarin.Forms.Application.Current).RegisterPopup(popup);

            popup.OnDismiss += (object s, EventArgs a) => {
                if (Changed)
                {
                    if (ParentPage != null)
                        ParentPage.Changed = true;

                    // Reloads with the loader shown, so the points and the button reflect the
                    // collection.
                    Refresh();
                }
            };
        }
    }
}
