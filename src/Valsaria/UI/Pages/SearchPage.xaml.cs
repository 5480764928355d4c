using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Valsaria.EventsArgs;
using Valsaria.UI.Pages.Core;
using Valsaria.Utils;

namespace Valsaria.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public abstract partial class SearchPage : LoadingPage, IRefreshablePage
	{
		#region Properties
		public string SearchedText
		{
			get => SearchBar.Text;
			set => SearchBar.Text = value;
		}
		readonly Timer _timer;
		bool _hasBeenInitialized;
		
		bool _isLazy;
		bool _isLoading;
		bool _isLoadingEnded;
		bool _refreshed;
		int _lastCharTimestamp;
		int _segment;
		string _query;
		ObservableCollection<ISearchableItem> _items;

		#endregion Properties


		#region Delegates, Events

		public event EventHandler<NewSearchEventArgs> NewSearchRequest;

		public event EventHandler<ISearchableItem> SearchItemSelected; 

		#endregion Delegates, Events

		protected abstract SearchDataTemplateSelector GetDataTemplateSelector();

		#region Constructors
		protected SearchPage()
		{
			_hasBeenInitialized = false;

			//configure timer
			_timer = new Timer(1000)
			{
				TickAction = _onTimerTick
			};
			_timer.Stop += (object sender, DateTime time) => {
				_newSearch();
			};
			
			InitializeComponent();

			if (Device.RuntimePlatform == Device.Android)
			{
				SearchBar.HeightRequest = 45;
				SearchBar.Margin = new Thickness(0, 0, 0, 5);
			}
			
			DidAppear += _onDidAppear;
			this.IsLoading = false;
		} 
		#endregion Constructors

		#region Private methods

		private void _reset()
		{
			_isLoading = false;
			_isLoadingEnded = false;
			_segment = 0;

			_items.Clear();
			_items.Add(new LoaderSearchItem());
		}

		private void _newSearch()
		{
			// Only starts over when no segment request is pending and the trimmed text differs
			// from the last query, so a pause or a search button press with unchanged text sends
			// nothing.
			if (!(this._isLoading) && !this._query.Equals(SearchBar.Text.Trim()))
			{
				this._reset();

				//launch new request
				_query = SearchBar.Text.Trim();
				this._newSearchRequest();
			}
		}

		private void _newSearchRequest()
		{
			//è arrivato un nuovo segmento di ricerca, di conseguneza devo ri-settare il loading a true
			this._isLoading = true;

			//lancio la nuova richiesta
			if (NewSearchRequest != null)
			{
				NewSearchRequest (this, new NewSearchEventArgs () {
					IsLazy = _isLazy,
					Segment = _segment,
					Query = _query
				});
			}

			// Advanced after the request is raised, so the handler sees the segment being asked
			// for: the first request carries 0, the next 1.
			_segment++;
		}

		private void _loadNextItems()
		{
			// At most one segment request is outstanding; AddNewItems clears the pending flag, and
			// an empty reply stops further paging until the next reset.
			if (!(this._isLoading) && !(this._isLoadingEnded))
			{
				this._newSearchRequest();
			}
		}
		#endregion Private methods

		#region Handlers

		async void _onDidAppear(object o, EventArgs eventArgs)
		{
			// The first request for an empty query is made only once after each Refresh, on the
			// first appearance, not on every return to the page.
			if (!_refreshed)
			{
				_loadNextItems();
				_refreshed = true;
			}
		}
		
		async void _onSearchButtonPressed(object sender,EventArgs e)
		{
			_newSearch();
		}

		/// <summary>
		/// Each keystroke only records its time; the timer, started once, decides when typing has
		/// paused and its Stop event runs the search.
		/// </summary>
		async void _onSearchQueryChanged(object sender, TextChangedEventArgs e)
		{
			_lastCharTimestamp = DateTime.UtcNow.TimeStamp ();

			if (!(_timer.IsRunning))
			{
				_timer.RequestStart();
			}
		}

		async void _onItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			//if the selected item is not null
			if(e.SelectedItem != null)
			{
				//casto ad ISearchableItem
				var item = e.SelectedItem as ISearchableItem;

				if(item != null && SearchItemSelected != null)
				{
					//lancio l'evento
					this.SearchItemSelected(this, item);
				}

				//deseleziono l'elemento
				this.ListView.SelectedItem = null;
			}
		}

		#endregion Handlers

		#region Timer
		//execute when the timer ticks
		private bool _onTimerTick(int tick, int timespan)
		{
			int now = DateTime.UtcNow.TimeStamp ();

			//if elapsed more than one second, that is, I don't write anything in one second
			return now - _lastCharTimestamp <= 1;
		}

		#endregion Timer

		#region Interface

		/// <summary>
		/// Must be called before Refresh or AddNewItems, which throw otherwise; it also calls
		/// Refresh itself.
		/// </summary>
		protected void InitializeComponents(bool isLazy = false)
		{
			_hasBeenInitialized = true;

			//is a lazy search page?
			_isLazy = isLazy;

			//configuro ListView
			_items = new ObservableCollection<ISearchableItem> ();
			// The list always ends with a loader row; AddNewItems removes the last row assuming it
			// is that loader.
			_items.Add(new LoaderSearchItem());

			this.ListView.ItemsSource = _items;
			this.ListView.ItemTemplate = GetDataTemplateSelector();

			if(this._isLazy)
			{
				//impostare il lazyloading
				this.ListView.ItemAppearing += (object sender, ItemVisibilityEventArgs args) =>
				{
					if (_items.Count > 0)
					{
						var row = _items.Count - 1;

						//if the last row is equal to the row currently showed
						if (args.Item == _items[row])
						{
							this._loadNextItems();
						}
					}
				};
			}

			Refresh();
		}

		public void Refresh()
		{
			if (_hasBeenInitialized)
			{
				_reset();
				
				//set search params as default
				_query = "";
				// Clearing this lets the next appearance issue the first request for the empty
				// query.
				_refreshed = false;
				
				//reset query
				this.SearchBar.Text = _query;
			}
			else
			{
				throw new NullReferenceException("You have to call 'InitializeComponents(bool isLazy = false)' before do anything else.");
			}
		}

		public void AddNewItems(IList<ISearchableItem> newItems)
		{
			if (_hasBeenInitialized)
			{
				//rimuovo il loader
				var row = _items.Count - 1;
				// Removes the trailing loader before appending, so results never sit after a
				// loader; the loader is put back only if more may follow.
				_items.RemoveAt(row);

				//if we ha new items
				if (newItems.Count > 0)
				{
					//addo gli item al datasource
					foreach (var item in newItems)
						_items.Add(item);
					
					//aggiungo il loader alla fine, senza poi sapere se è il caso o meno di metterlo, ci pensa il metodo ViewCell.GetHeight() a nasconderlo se necessario
					_items.Add(new LoaderSearchItem());
				}
				else //when there are no more items, set the flag to true
				{
					// An empty segment marks the end of results and leaves no loader row.
					this._isLoadingEnded = true;
				}

				//set isLoading to false
				this._isLoading = false;
			}
			else
			{
				throw new NullReferenceException("You have to call 'InitializeComponents(bool isLazy = false)' before do anything else.");
			}
		}

		#endregion Interface
	}
}
