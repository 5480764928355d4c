/*
 * Hosts a map built in code that works in one of two modes, chosen at construction. In home mode
 * it asks the server for the pins and cluster circles inside the visible region, optionally
 * filtered by a category from a picker, and asks again whenever the map is zoomed or moved. In
 * product mode it shows the pin of one product, frames it, and offers a button that opens that
 * position in an external map. AsyncInit builds the layout on the main thread and assigns ProdMap,
 * so Refresh and the pin helpers depend on it having run. The numbers of the clusters drawn from
 * one reply are sent back with the next request.
 */
using Prometheus.Appeal.Search.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class ProductMapView : RelativeLayout
    {
        /// <summary>
        /// Shared by the zoom and view-change handlers; false until the first of those events has
        /// waited 300 ms.
        /// </summary>
        bool _awaited;
        /// <summary>
        /// true when the view is shown on the home page: pins and clusters of the visible area are loaded from the server
        /// </summary>
        bool _fromHome;

        /// <summary>
        /// returns a dictionary keys with bounds repesenting the actual map bounds in TopLeftCorner, TopRightCorner ecc..
        ///  they will be latitude ane longitude:
        ///  [top_left_lat, top_left_lng, bottom_left_lat , bottom_left_lng, top_right_lat, top_right_lng, bottom_right_lat, bottom_right_lng]
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> BoundsDict()
        {
            Dictionary<string, string> routeBoundsDict = new();
            try
            {
                // Any exception from the renderer is caught below, so the method returns null and
                // ReloadMapPins then skips the request.
                var bounds = ProdMap.ICustomMapRenderer.CustomMapVisibleRegionBounds();
                // Invariant culture keeps '.' as the decimal separator whatever the device locale,
                // so 41.9 is sent as "41.9" and never "41,9".
                routeBoundsDict["top_left_lat"] = bounds.TopLeftCorner.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["top_left_lng"] = bounds.TopLeftCorner.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["bottom_left_lat"] = bounds.BottomLeftCorner.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["bottom_left_lng"] = bounds.BottomLeftCorner.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["top_right_lat"] = bounds.TopRightCorner.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["top_right_lng"] = bounds.TopRightCorner.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["bottom_right_lat"] = bounds.BottomRightCorner.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                routeBoundsDict["bottom_right_lng"] = bounds.BottomRightCorner.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                return null;
            }
            return routeBoundsDict;
        }

        // product clusters already loaded
        public List<IClusterObjet> Clusters { get; set; }

        /// <summary>
        /// Empty means no category filter; ReloadMapPins sends category_id only when this is
        /// non-blank.
        /// </summary>
        string selectedCatId = "";


        private List<MapCategoryObject> _categories { get; set; }
        /// <summary>
        /// Assigning a list also fills the picker, once both the list and the picker exist.
        /// </summary>
        public List<MapCategoryObject> Categories
        {
            get { return _categories; }
            set { _categories = value; SetPickerDataSource(); }
        }

        /// <summary>
        /// Static, so it is shared by every instance in the process: only the first map built on
        /// Android waits before creation.
        /// </summary>
        static bool LoadAtLeastOnce = false;
        CustomMap ProdMap { get; set; }
        public List<IPinObject> ProdToDisplay { get; set; }
        Picker CategoryPicker { get; set; }
        public IPinObject CurrentProd { get; set; }

        /// <summary>
        /// AsyncInit is not awaited, so the constructor returns before ProdMap exists.
        /// </summary>
        public ProductMapView(IPinObject prodToDisplay, bool fromHome = false)
        {
            InitializeComponent();
            CurrentProd = prodToDisplay;
            _fromHome = fromHome;
            AsyncInit();
        }

        void SetPickerDataSource()
        {
            if (CategoryPicker == null || Categories == null)
                return;
            // An "All" entry with an empty id is inserted into the assigned list itself, so
            // choosing it clears the filter.
            Categories.Insert(0, new MapCategoryObject { id = "", nome = " - " + global::Prometheus.FirstTheme.Resources.Strings.Get("All") + " - " });
            CategoryPicker.ItemsSource = Categories;
            CategoryPicker.ItemDisplayBinding = new Binding("nome");
        }

        async void AsyncInit()
        {
            if (Device.RuntimePlatform == Device.Android && !LoadAtLeastOnce)
                await System.Threading.Tasks.Task.Delay(2500);
            // Location counts as active only when neither configured coordinate equals 360;
            // Refresh repeats the check so the user marker follows later changes.
            var isLocationActive = global::Prometheus.Core.Configs.Lat != 360 && global::Prometheus.Core.Configs.Lng != 360;
            Device.BeginInvokeOnMainThread(() =>
            {
                var mapl = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 10
                };

                ProdMap = new CustomMap
                {
                    IsShowingUser = isLocationActive,
                    MapType = MapType.Street,
                };
                mapl.Children.Add(ProdMap);

                if (_fromHome)
                {
                    var nb = new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        Spacing = 10,
                        Orientation = StackOrientation.Horizontal
                    };
                    var search = new Xamarin.Forms.Image
                    {
                        Source = "search.png",
                        HeightRequest = 28,
                        WidthRequest = 28,
                        Margin = new Thickness(10, 0, 0, 0)
                    };
                    nb.Children.Add(search);
                    CategoryPicker = new Picker
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Title = global::Prometheus.FirstTheme.Resources.Strings.Get("Search")
                    };
                    // A cleared selection (index -1) or an item that is not a category resets the
                    // filter without reloading; a real choice stores its id and reloads the
                    // visible area.
                    CategoryPicker.SelectedIndexChanged += (sender, e) =>
                    {
                        if (CategoryPicker.SelectedIndex == -1)
                        {
                            selectedCatId = "";
                            return;
                        }
                        if (!(CategoryPicker.SelectedItem is MapCategoryObject cat))
                        {
                            selectedCatId = "";
                            return;
                        }
                        else
                            selectedCatId = cat.id;
                        Refresh();
                    };
                    nb.Children.Add(CategoryPicker);

                    mapl.Children.Add(nb);
                }
                else
                {
                    var navigation = new Xamarin.Forms.Button
                    {
                        Text = "📍 " + global::Prometheus.FirstTheme.Resources.Strings.Get("Navigator").ToUpper(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        TextColor = global::Prometheus.Core.Configs.MainColors[0],
                        BorderColor = Color.Transparent
                    };
                    navigation.Clicked += (sender, e) => { OpenMap(); };
                    mapl.Children.Add(navigation);
                }
                MapContentView.Content = mapl;
                // The first load runs here, right after ProdMap is set and before the change
                // handlers are attached.
                Refresh();
                ProdMap.CustomMapZoomChanged += async (sender, args) => {

                    // The first zoom or move waits 300 ms before its refresh; after that each
                    // event reloads at once.
                    if (!_awaited)
                    {
                        await System.Threading.Tasks.Task.Delay(300);
                        _awaited = true;
                    }
                    Refresh();
                };
                ProdMap.CustomMapViewChanged += async (sender, args) => {
                    if (!_awaited)
                    {
                        await System.Threading.Tasks.Task.Delay(300);
                        _awaited = true;
                    }
                    Refresh();
                };
                // In home mode a tapped callout loads that product by its pin id; otherwise it
                // opens navigation to CurrentProd.
                ProdMap.PinCalloutTapped += (_sender, _e) => {
                    if (_fromHome)
                    {
                        if (_e.pinId != null)
                            Prometheus.LoadSingleProduct(_e.pinId);
                    }
                    else
                        OpenMap();
                };
                // Home mode starts on a fixed centre with a span of 10 degrees each way.
                if (_fromHome)
                    ProdMap.MoveToRegion(new MapSpan(new Position( 41.9099856, 12.3955693), 10, 10));
                LoadAtLeastOnce = true;
            });
        }

        void OpenMap()
        {
            var service = DependencyService.Get<Valsaria.Services.IFileService>();
            // Returns without doing anything when no file service is registered or there is no
            // product.
            if (service == null || CurrentProd == null)
                return;
            var lat = CurrentProd.Lat;
            var lng = CurrentProd.Lng;
            service.OpenMapPin(lat, lng, CurrentProd.Name);
        }

        public void Refresh()
        {
            var isLocationActive = global::Prometheus.Core.Configs.Lat != 360 && global::Prometheus.Core.Configs.Lng != 360;
            ProdMap.IsShowingUser = isLocationActive;

            // Home mode reloads pins from the server; product mode only re-centres on CurrentProd.
            if (_fromHome)
                ReloadMapPins();
            else
                RefreshMapPins();
        }

        void RefreshMapPins()
        {
            if (CurrentProd == null)
                return;
            // The list is rebuilt around CurrentProd alone, so product mode shows at most one pin.
            ProdToDisplay = new List<IPinObject>() { CurrentProd };

            var lat = .0;
            var lng = .0;
            // Sentinels lie outside valid coordinates, so the first kept position sets every
            // bound.
            var maxLat = -1000.0;
            var maxLng = -1000.0;
            var minLng = 1000.0;
            var minLat = 1000.0;
            ProdMap.Pins.Clear();
            for (int i = 0; i < ProdToDisplay.Count; i++)
            {
                try
                {
                    var userLat = ProdToDisplay[i].Lat;
                    var userLng = ProdToDisplay[i].Lng;
                    // A zero latitude or longitude is treated as missing and skipped, matching the
                    // same check in AddMapPin.
                    if (userLat == 0 || userLng == 0)
                        continue;
                    if (userLat > maxLat)
                        maxLat = userLat;
                    if (userLng > maxLng)
                        maxLng = userLng;
                    if (userLng < minLng)
                        minLng = userLng;
                    if (userLat < minLat)
                        minLat = userLat;

                    AddMapPin(ProdToDisplay[i]);
                }
                catch (Exception e) { }
            }
            // The span is the bounding box enlarged by 30%, and the centre is moved north by 10%
            // of the latitude span; points at lat 41 and 42 and lng 12 and 13 give spans of 1.3
            // and a centre of (41.6, 12.5).
            var latDelta = (maxLat - minLat) * 1.3;
            var lngDelta = (maxLng - minLng) * 1.3;
            lat = (maxLat + minLat) / 2 + (maxLat - minLat) * 0.1;
            lng = (maxLng + minLng) / 2;

            // Both spans have a floor of 0.02 degrees, so a single product (zero span) gets a 0.02
            // by 0.02 region centred on it.
            if (latDelta < 0.02)
                latDelta = 0.02;
            if (lngDelta < 0.02)
                lngDelta = 0.02;
            var region = new MapSpan(new Position(lat, lng), latDelta, lngDelta);

            ProdMap.MoveToRegion(region);
        }

        /// <summary>
        /// calls the server passing the map range coordinates to reload only the 
        /// map items that should be displayed on such area, 
        /// </summary>
        public void ReloadMapPins()
        {
            var prodBounds = BoundsDict();
            if (prodBounds == null)
                return;
            HttpHelper ph = new HttpHelper();
            var key = "";
            // Cluster numbers from the last reply are joined with commas, so 3 and 7 give "3,7";
            // Remove drops the trailing comma. With no clusters, old_cluster is sent empty.
            if (Clusters != null && Clusters.Count > 0)
            {
                foreach (var cluster in Clusters)
                {
                    key += $"{cluster.quad_numb},";
                }
                key = key.Remove(key.Length - 1);
            }
            prodBounds["old_cluster"] = key;
            if (!string.IsNullOrWhiteSpace(selectedCatId))
                prodBounds["category_id"] = selectedCatId;
            // The bounds are sent as request parameters; the reply is handled by the OnResult and
            // OnError handlers below.
            ph.Get<ProductMapHttpresponce>(
                "api_localized_product.php",
                prodBounds,
                null,
                true);
            ph.OnResult += (sender, e) =>
            {
                var s = (Valsaria.Utils.HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.ProductMapHttpresponce>)e;
                var response = s.response;
                // Existing pins and circles are cleared before Success is checked, so an
                // unsuccessful reply leaves the map empty and shows an alert.
                ProdMap.ICustomMapRenderer.ClearOverlays();
                ProdMap.ICustomMapRenderer.RemovePins();
                if (response.Success != 1)
                {
                    Prometheus.DisplayAlert("Errore", "Errore durante il caricamento della mappa", "Chiudi", Valsaria.Utils.AlertKind.Error);
                    return;
                }

                if (response.clusters != null && response.clusters.Count > 0)
                    ClusterPutter(response.clusters);
                if (response.items != null && response.items.Count > 0)
                    PinPutter(response.items);
                // Categories are taken only from a reply that arrives while none are set, so later
                // replies do not change the picker.
                if (Categories == null)
                    Categories = response.categorie;
            };
            ph.OnError += (sender, e) =>
            {
               // On a request error the shared loading flag is reset and an alert is shown; the
               // map keeps what it already showed.
               Prometheus.FirstResponderIsLoading = false;
               Prometheus.DisplayAlert("Errore", "Errore durante il caricamento della mappa", "Chiudi", Valsaria.Utils.AlertKind.Error);
            };
        }

        /// <summary>
        /// Ignores a null product or one with a zero coordinate; any other product becomes a
        /// default-type pin whose id is the product Id, which is the value callout taps pass to
        /// LoadSingleProduct.
        /// </summary>
        public void AddMapPin(IPinObject prod)
        {
            if (prod == null || prod.Lat == 0 || prod.Lng == 0)
                return;
            var loc = new Position(prod.Lat, prod.Lng);
            CustomMapPinType type = CustomMapPinType.Default;
            var pin = new CustomMapPin { type = type, position = loc, title = prod.Name, pinId = prod.Id };
            ProdMap.ICustomMapRenderer.AddCustomPin(pin, false);
        }

        void PinPutter(List<PinObject> items)
        {

            // An exception for one item is swallowed, so the remaining pins are still added.
            for (int i = 0; i < items.Count; i++)
            {
                try
                {
                    AddMapPin(items[i]);
                }
                catch (Exception e)
                { }
            }
        }

        void ClusterPutter(List<ClusterObjet> clusters)
        {
            // Clusters is replaced, not extended: it holds only the circles drawn from this reply,
            // which the next ReloadMapPins sends as old_cluster.
            Clusters = new List<IClusterObjet>();
            for (int i = 0; i < clusters.Count; i++)
            {
                try
                { 
                    var position = new Position(clusters[i].Lat, clusters[i].Lng);
                    var circle = new CustomCircle
                    {
                        Position = position,
                        Radius = clusters[i].radius
                    };
                    ProdMap.ICustomMapRenderer.AddCircle(circle);
                    Clusters.Add(clusters[i]);
                }
                catch (Exception en) { }
            }
        }
    }
}
