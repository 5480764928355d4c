/*
 * Shows the prize catalogue for one card, loaded page by page from the server. LoadItems requests
 * the next segment and appends its prizes to ElencoPremi. An empty segment stops further paging.
 * Scrolling to the last item loads more once paging is active. Tapping a prize opens its detail
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prometheus;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product
{
    public partial class PremioListPage : LoadingPage, IRefreshablePage
    {
        public ObservableCollection<PremioCatalogo> DataSource;
        public ObservableCollection<PremioCatalogo> DataSourceFiltered;
        /// <summary>
        /// Static, so it is shared by every instance of the page.
        /// </summary>
        public static object itemLocker = new object();

        public string idTessera { get; set; }
        public ObservableCollection<PremioCatalogo> ElencoPremi { get; set; }
        int _section { get; set; }
        bool LazyLoadingEnabled { get; set; }
        public bool isModal { get; set; }
        public bool Changed { get; set; }
        public bool CanLoadMore { get; set; } = true;

        public PremioListPage(string id_tessera)
        {
            InitializeComponent();
            ElencoPremi = new ObservableCollection<PremioCatalogo>();
            Title = "Catalogo Premi";
            this.idTessera = id_tessera;

            listView.ItemAppearing += (sender, e) =>
            {
                // Paging stops once an empty segment has set CanLoadMore to false. It also waits
                // until at least one prize is shown.
                if (loadingItems || ElencoPremi.Count == 0 || !CanLoadMore)
                    return;
                if (e.Item == ElencoPremi[ElencoPremi.Count - 1])
                {
                    if (LazyLoadingEnabled)
                        this.LoadItems();
                }
            };

            // Once a non-empty segment has been loaded, each reappearance restarts from segment 0
            // with a new collection. Before that, it just requests the next segment.
            DidAppear += (s, e) =>
            {
                if (this.LazyLoadingEnabled)
                    this.Refresh();
                else
                    this.LoadItems();
            };
        }

        public void Refresh()
        {
            _section = 0;
            ElencoPremi = new ObservableCollection<PremioCatalogo>();
            CanLoadMore = true;
            LoadItems();
        }
        
        public void LoadItems(string ricerca = "")
        {
            IsLoadingMore = true;
            HttpHelper request = new HttpHelper();
            // The segment number is sent, then incremented: a fresh page sends "0" and then "1",
            // "2" and so on. The number advances even if the request fails.
            request.Get<PremiHttpResponse>("api_premi.php", new Dictionary<string, string>
            {
                ["segmento"] = (_section++).ToString(),
                ["action"] = "get_list",
                ["id_tessera"] = idTessera,
            });
            request.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<PremiHttpResponse>)e).response;

                IsLoadingMore = false;
                if (response.Success == 1)
                {
                    if (response.premi != null && response.premi.Count() > 0)
                    {
                        LazyLoadingEnabled = true;
                        foreach (var premio in response.premi)
                        {
                            ElencoPremi.Add(premio);
                        }
                        LoadView();
                    }
                    else
                    {
                        // An empty segment ends paging and disables the reload-on-appear path,
                        // while still refreshing the list.
                        CanLoadMore = false;
                        LazyLoadingEnabled = false;
                        LoadView();
                        //se è vuoto, non posso più continuare col caricamento
                    }
                }
                else
                {
                    DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok");
                }
            };
            request.OnError += (sender, e) =>
            {
                IsLoadingMore = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
        bool loadingItems { get; set; }
        /// <summary>
        /// This maps directly onto the app-wide loading flag, so it reflects any other loading work
        /// in the app too.
        /// </summary>
        public Boolean IsLoadingMore
        {
            get { return Prometheus.AppIsLoading; }
            set { Prometheus.AppIsLoading = value; }
        }
        void LoadView()
        {
            if (ElencoPremi != null && ElencoPremi.Count > 0)
            {
                // Setting the source to null first makes the list rebind, even when the same
                // collection instance is assigned again.
                listView.ItemsSource = null;
                DataSource = ElencoPremi;
                DataSource = ElencoPremi;
                listView.ItemsSource = DataSource;
            }
            else
            {
                listView.ItemsSource = null;
                DataSource = null;
            }
        }

        void CellSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (this.listView.SelectedItem != null && listView.SelectedItem is PremioCatalogo)
            {
                this.HandleClientSelected((PremioCatalogo)e.SelectedItem);
            }
            this.listView.SelectedItem = null; //E' assolutamente necessaria questa linea, sn incasinate la navigazione
        }
        async void HandleClientSelected(PremioCatalogo client)
        {
            if (client != null)
            {
                // The list page is passed to the detail page along with the card id, the prize id
                // and the prize.
                var page = new PremioPage(idTessera, client.id, client.premio, this);
                await ControllerPage.PushNewPage(page);
            }
        }
    }
}
