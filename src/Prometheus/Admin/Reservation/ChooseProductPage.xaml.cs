/*
 * Lists the categories or products of a chosen activity, fetched one segment at a time from
 * api_azienda_get_ordinable_products.php. With Tipo "categoria", tapping an item pushes another
 * instance with tipo "prodotto" and that item's id, forwarding FromCalendarDate and OnModalClosed.
 * Tapping a product adds it to the cart. _section is the segment index sent with each request;
 * results accumulate in ElencoProdotti, and LoadView binds that collection to the list. Scrolling
 * onto the last item fetches the next segment. Clearing the search text restarts from segment 0,
 * and the search button runs a filtered first segment.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Valsaria.UI.Pages;
using Prometheus.Navigation;
using System.Collections.Generic;
using Prometheus.Core.Utils;
using Valsaria.Utils;
using Prometheus.Core.HttpResponses;

namespace Prometheus.Admin.Reservation
{
    using Activity = global::Prometheus.Core.Entities.Activity;
    using Product = global::Prometheus.Core.Entities.Product;

    public partial class ChooseProductPage : LoadingPage, IRefreshablePage
    {
        
        public static object itemLocker = new Object();
        Activity _attivitaSelected { get; set; }

        string IdCategoria { get; set; } = "";
        public ObservableCollection<Product> ElencoProdotti { get; set; }
        public ObservableCollection<Product> DataSource;
        public ObservableCollection<Product> DataSourceFiltered;

        /// <summary>
        /// Only compared against "categoria"; any other value makes the page list products.
        /// </summary>
        string Tipo { get; set; }

        /// <summary>
        /// Segment index for the next request. LoadItems sends it and then increments it, so
        /// successive requests send "0", "1", "2".
        /// </summary>
        int _section { get; set; }

        /// <summary>
        /// Set true when a response brings products and false when one comes back empty. DidAppear
        /// also uses it to choose between a full Refresh and a plain LoadItems.
        /// </summary>
        bool LazyLoadingEnabled { get; set; }
        /// <summary>
        /// Cleared by an empty response and by a search; while false, scrolling requests no further
        /// segments.
        /// </summary>
        public bool CanLoadMore { get; set; } = true;

        /// <summary>
        /// Forwarded to nested pages and to Prometheus.AddToCart.
        /// </summary>
        public DateTime? FromCalendarDate { get; set; }

        public bool isModal { get; set; }
        public EventHandler OnModalClosed { get; set; }

        public ChooseProductPage(Activity selectedActivity, string tipo = "categoria", string id_categoria = "")
        {
            InitializeComponent();
            this.Tipo = tipo;
            this.IdCategoria = id_categoria;

            

            if (this.Tipo == "categoria")
            {
                this.Title = "Scegli una Categoria";
            }
            else
            {
                this.Title = "Scegli un Prodotto";
            }

            ElencoProdotti = new ObservableCollection<Product>();

            this._attivitaSelected = selectedActivity;
            
            if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                this.SearchBar.HeightRequest = 45;
                this.SearchBar.Margin = new Thickness(0, 0, 0, 5);
            }

            // The scan action appears only when Configs.AdminVersioning is "2". A scan result with
            // a non-blank id_prodotto goes straight to the cart with its variant and values;
            // anything else shows the generic error.
            if (Configs.AdminVersioning == "2")
            {
                this.ToolbarItems.Add(new ToolbarItem("Scan", "qrcode.png", () =>
                {
                    AdminPage.HandleScanProductCode(_attivitaSelected.Id, async delegate (AdminChooseProductsHttpResponse obj)
                    {
                        if (!String.IsNullOrWhiteSpace(obj.id_prodotto))
                        {
                            Prometheus.AddToCart(obj.id_prodotto, obj.id_variante, null, obj.valori, _attivitaSelected, FromCalendarDate, null);
                        }
                        else
                        {
                            await Prometheus.DisplayUnknownError();
                        }
                    });
                }));
            }

            this.listView.ItemAppearing += (sender, e) =>
            {

                if (this.loadingItems || ElencoProdotti.Count == 0 || !CanLoadMore)
                    return;
                // Only the appearance of the last item in ElencoProdotti triggers the next
                // segment. This works because LoadView binds that same collection as ItemsSource.
                if (e.Item == ElencoProdotti[ElencoProdotti.Count - 1] && LazyLoadingEnabled)
                {
                    LoadItems();
                }
            };
            // On each appearance, a page that was paging restarts from segment 0 with its
            // accumulated items discarded; otherwise it requests the current segment.
            DidAppear += (object s, EventArgs e) =>
            {
                if (LazyLoadingEnabled)
                {
                    Refresh();
                } else
                {
                    LoadItems();
                }
            };
        }

        /// <summary>
        /// ElencoProdotti is replaced rather than cleared, so the list keeps showing the old items
        /// until LoadView rebinds it.
        /// </summary>
        public void Refresh()
        {
            _section = 0;
            ElencoProdotti = new ObservableCollection<Product>();
            CanLoadMore = true;
            LoadItems();
        }

        /// <summary>
        /// An empty ricerca means no filter, and the parameter is then left out of the request.
        /// </summary>
        public void LoadItems(string ricerca = "")
        {

            IsLoadingMore = true;

            HttpHelper http = new HttpHelper();
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["selected_activity_id"] = _attivitaSelected.Id;
            param["id_categoria"] = this.IdCategoria;
            param["tipo"] = Tipo;
            param["tipologia"] = Configs.TipologiaProdottiAdmin;
            param["segmento"] = $"{_section}";

            if(ricerca != "")
            {
                param["ricerca"] = ricerca;
            }
            // The index advances before the response arrives, so a failed request still moves on
            // to the next segment.
            _section++;

            http.Get<AdminProductsHttpResponse>("api_azienda_get_ordinable_products.php", param);

            http.OnResult += (object sender, EventArgs e) =>
            {
                HttpHelperEventArgs<AdminProductsHttpResponse> arg = (HttpHelperEventArgs<AdminProductsHttpResponse>)e;
                AdminProductsHttpResponse content = arg.response;
                IsLoadingMore = false;

                if (content.Success == 1)
                {
                    // For a moment ItemsSource holds only this segment. LoadView then rebinds it
                    // to the accumulated ElencoProdotti, or to null if that is empty.
                    this.listView.ItemsSource = content.products;

                    // A null or empty product list marks the end of the data: paging stops, and
                    // the view is redrawn from what has already accumulated.
                    if (content.products != null && content.products.Count > 0)
                    {
                        LazyLoadingEnabled = true;
                        foreach (Product item in content.products)
                        {
                            ElencoProdotti.Add(item);
                        }
                        LoadView();
                    } else
                    {
                        CanLoadMore = false;
                        LazyLoadingEnabled = false;
                        LoadView();
                    }
                }
                else
                {
                    Prometheus.DisplayError(content.Error);
                }
            };
            
            
            
            http.OnError += (object sender, Exception e) =>
            {
                // Clears IsLoading and IsLoadingMore, so the shared AppIsLoading flag set at the
                // start does not stay true after a failed request.
                IsLoading = false;
                IsLoadingMore = false;

                Prometheus.DisplayUnknownError(e);
            };
        }
        
        private bool loadingItems { get; set; }

        /// <summary>
        /// Reads and writes the app-wide Prometheus.AppIsLoading flag, so the loading state is
        /// shared with whatever else uses that flag.
        /// </summary>
        public bool IsLoadingMore
        {
            get { return Prometheus.AppIsLoading; }

            set { Prometheus.AppIsLoading = value; }
        }

        /// <summary>
        /// Setting ItemsSource to null before assigning the collection makes the list rebind even
        /// when the same instance is assigned again.
        /// </summary>
        void LoadView()
        {
            if (ElencoProdotti != null && ElencoProdotti.Count > 0)
            {
                this.listView.ItemsSource = null;
                DataSource = ElencoProdotti;
                
                this.listView.ItemsSource = DataSource = ElencoProdotti;

            } else
            {
                this.listView.ItemsSource = null;
                DataSource = null;
            } 
        }

        /// <summary>
        /// In category mode a tap drills into that category's products; in product mode it adds the
        /// product to the cart with no variant or values.
        /// </summary>
        void CellSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (this.Tipo == "categoria")
            {

                if (e.SelectedItem != null && e.SelectedItem is Product)
                {
                    Product selected = (Product)e.SelectedItem;
                    ControllerPage.PushNewPage(new ChooseProductPage(_attivitaSelected, "prodotto", selected.Id) { FromCalendarDate = this.FromCalendarDate, OnModalClosed = OnModalClosed });
                }
            } else
            {
                if (e.SelectedItem != null && e.SelectedItem is Product)
                {
                    Product selected = (Product)e.SelectedItem;
                    Prometheus.AddToCart(selected.Id, null, null, null, _attivitaSelected, FromCalendarDate, this.OnModalClosed);
                }
            }
            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;
        }

        

        /// <summary>
        /// Only an emptied search box sends a request, restarting the unfiltered listing from
        /// segment 0 with paging enabled again. Typing text sends nothing; filtering waits for the
        /// search button.
        /// </summary>
        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            string newValue = e.NewTextValue;

            if (newValue == null || newValue.Length == 0)
            {
                _section = 0;
                ElencoProdotti = new ObservableCollection<Product>();
                CanLoadMore = true;
                this.LoadItems();
            }
        }

        /// <summary>
        /// A non-empty search resets to segment 0 and turns CanLoadMore off, so only the first
        /// segment of the results is shown. A later Refresh from DidAppear turns paging back on
        /// without the filter.
        /// </summary>
        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            this.SearchBar.Unfocus();
            string searchText = this.SearchBar.Text;

            if (searchText != null && searchText.Length > 0)
            {
                _section = 0;
                ElencoProdotti = new ObservableCollection<Product>();
                CanLoadMore = false;
                this.LoadItems(searchText);
            }
        }
    }
}
