/*
 * Loads a category list from the server each time the page appears, shows it in a list, and opens
 * a category page when a row is tapped. The DidAppear handler replaces ElencoCategorie and calls
 * LoadItems, whose HTTP result handler fills that collection and then calls LoadView to bind it to
 * the list. Pressing the search button opens either a web page built from Configs.UrlRicerca or a
 * SearchPage for the typed text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Prometheus.Core;
using Prometheus.Navigation;
using Prometheus.Resources;
using Prometheus.Core.Utils; 

namespace Prometheus.UtilityPages
{
     public partial class RicercaPage : Valsaria.UI.Pages.LoadingPage
	{
        public EventHandler OnSearch { get; set; }
        public EventHandler OnClickCategoria { get; set; }

        public ObservableCollection<Categorie> ElencoCategorie { get; set; }
		public ObservableCollection<Categorie> DataSource;

        public string pageType { get; set; }
        public string pageId { get; set; }

        public RicercaPage ()
		{            
            Title = Strings.Get ("Search");
            InitializeComponent ();

            if (Device.RuntimePlatform == "Android")
            {
                SearchBar.HeightRequest = 45;
                SearchBar.Margin = new Thickness(0, 0, 0, 5);
            }
            SearchBar.Placeholder = "Cerca";
            ElencoCategorie = new ObservableCollection<Categorie>();
            // Each appearance starts from a new empty collection, so reloading does not append the
            // same categories to those from an earlier load.
            DidAppear += (object s, EventArgs e) => {
                ElencoCategorie = new ObservableCollection<Categorie>();
                LoadItems();
            };
        }

        /// <summary>
        /// Binds the list only when categories exist; a null or empty collection leaves both the
        /// list and DataSource set to null.
        /// </summary>
        public void LoadView()
        {
            if (ElencoCategorie != null && ElencoCategorie.Count > 0)
            {
                // Clears the old binding before the collection is assigned again.
                listView.ItemsSource = null;
                DataSource = ElencoCategorie;
                listView.ItemsSource = DataSource = ElencoCategorie;
            }
            else {
                listView.ItemsSource = null;
                DataSource = null;            
            }                        
        }

		/// <summary>
		/// Requests action=get_categorie from api_categorie.php. When Success is 1, every returned
		/// category is appended and LoadView runs, even if none came back. Any other Success value
		/// shows the response's Error text in an alert. A request failure goes to
		/// DisplayUnknownError.
		/// </summary>
		public void LoadItems()
		{
            HttpHelper h = new HttpHelper();
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars["action"] = "get_categorie";

            h.Get<CategorieHttpResponse>("api_categorie.php", pars);
            h.OnResult += (sender, e) =>
            {
                Valsaria.Utils.HttpHelperEventArgs<CategorieHttpResponse> args =  (Valsaria.Utils.HttpHelperEventArgs<CategorieHttpResponse>)e;
                CategorieHttpResponse r= args.response;
                
                if (r.Success == 1)
				{
					if (r.categorie != null && r.categorie.Count > 0)
					{
						foreach (Categorie c in r.categorie) {
						    ElencoCategorie.Add(c);
						}
						LoadView();
					}
					else {
						LoadView();
					}
				}
				else {
					DisplayAlert(Valsaria.Resources.Strings.Get("Error"), r.Error, "Ok");
				}
            };
            h.OnError += (sender, e) =>
            {
                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Only Categorie rows open a page. The selection is then reset to null so the same row can
        /// be tapped again; the event raised by that reset is ignored by the null check.
        /// </summary>
        void CellSelected (object sender, SelectedItemChangedEventArgs e)
		{
			if (listView.SelectedItem != null)
			{
                if (listView.SelectedItem is Categorie)
                {
                    HandleCategoriaSelected((Categorie)e.SelectedItem);
                }
            }      
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Stores the category as pageType "categoria" with its id, then pushes a themed
        /// DynamicBlockPage built from those two values.
        /// </summary>
        async void HandleCategoriaSelected(Categorie client)
       {
        if(client != null)
            {                
                pageType = "categoria";
                pageId = client.id;

                Page page = new DynamicBlockPage(null, pageType, pageId, "" , false, false).GetThemedPage();
                await ControllerPage.PushNewPage(page); 
			}
        }

        void SearchTextChanged (object sender, TextChangedEventArgs e)
		{
            
		}

        /// <summary>
        /// The keyboard is dismissed first, and null or empty text does nothing.
        /// </summary>
        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            SearchBar.Unfocus();

            string txt = SearchBar.Text;
            if (txt != null && txt.Length > 0)
            {
                if (!string.IsNullOrEmpty(Configs.UrlRicerca))
                {
                    // The search text is URL-encoded and then appended to UrlRicerca.
                    WebViewPage w = new WebViewPage(txt, Configs.UrlRicerca + Uri.EscapeDataString(txt), false);
                    ControllerPage.PushNewPage(w);
                }
                else
                {
                    // With no search URL configured, the query goes to the app's own SearchPage
                    // instead.
                    Page page = new SearchPage(txt).GetThemedPage();
                    ControllerPage.PushNewPage(page); 
			}
        }
            
    }

        /// <summary>
        /// Server reply: Success and Error come from the base response, and categorie holds the
        /// returned list.
        /// </summary>
        public class CategorieHttpResponse : Valsaria.Utils.HttpResponse
        {
            public ObservableCollection<Categorie> categorie { get; set; }
        }

        public class Categorie
        {
            public string id { get; set; }
            public string nome { get; set; }
        }
    }
}
