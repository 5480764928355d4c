/*
 * Shows a paged list of scanned business-card contacts from api_scancard.php and lets the user act
 * on each one or add a new card from a photo. LoadItems asks for one segment at a time, using
 * _section as the page counter. It appends the results to ElencoContatti and rebinds the list view
 * through LoadView. Scrolling to the last row requests the next segment, while Refresh and the
 * search handlers reset the counter and the collection first. Tapping a row opens an action sheet,
 * and the photo path runs ChoosePic, HandleFileSelection and UploadImage, which opens ScanCardEdit
 * with the recognized card.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.Generic;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prometheus.Utils;
using Prometheus.Core;
using Prometheus.Core.Utils;
using System.IO;
using Valsaria;
using Valsaria.Utils;
using Valsaria.UI.Pages; 
 
namespace Prometheus.UtilityPages  
{
	public partial class ScanCardList : LoadingPage, IRefreshablePage
	{
		/// <summary>
		/// LoadView sets this to the same collection it binds to the list view, or to null when
		/// there is nothing to show.
		/// </summary>
		public ObservableCollection<CardData> DataSource;
		public ObservableCollection<CardData> DataSourceFiltered;
		private TaggedCustomerPicker _picker { get; set; }
		public string CustomerCreatedId { get; set; }
		public ObservableCollection<CardData> ElencoContatti { get; set; }
		public bool SearchActive = false;
		public bool ShowOnlyGestioneCredito { get; set; }

        /// <summary>
        /// Zero-based segment index sent as "segmento". LoadItems increments it as soon as the
        /// request is built, so the next call asks for the following segment; Refresh and both
        /// search handlers set it back to 0.
        /// </summary>
        private int _section { get; set; }
        /// <summary>
        /// Set true once a response brings at least one contact and false when a segment comes back
        /// empty. It gates scroll paging and decides whether DidAppear calls Refresh or LoadItems.
        /// </summary>
        private bool LazyLoadingEnabled { get; set; }
        private Dictionary<string, CardData> ClientIdAssociation { get; set; }
		/// <summary>
		/// Cleared when a segment returns no contacts and by a submitted search, which stops scroll
		/// paging; Refresh and clearing the search text set it back to true.
		/// </summary>
		public bool CanLoadMore { get; set; } = true;

		public ScanCardList(TaggedCustomerPicker picker = null)
		{

			InitializeComponent();
			ElencoContatti = new ObservableCollection<CardData>();
			Title = "Elenco Contatti";
			_picker = picker;

			if (Device.RuntimePlatform == Device.Android)
			{
				SearchBar.HeightRequest = 45;
				SearchBar.Margin = new Thickness(0, 0, 0, 5);
			}

			ToolbarItems.Add(new ToolbarItem("Aggiungi Nuovo", "addCustomer.png", async () => { ChoosePic(); }));

			// Infinite scroll: with 20 contacts loaded, the appearance of the item at index 19
			// calls LoadItems for the next segment, unless a request is already in flight or no
			// more data is expected.
			listView.ItemAppearing += (sender, e) =>
			{

				if (loadingItems || ElencoContatti.Count == 0 || !CanLoadMore)
				{
					return;
				}

				if (e.Item == ElencoContatti[ElencoContatti.Count - 1] && LazyLoadingEnabled)
				{
					LoadItems();
				}

			};
			// On each appearance, a page that already has data reloads from segment 0 through
			// Refresh; otherwise LoadItems continues from the current _section.
			DidAppear += (s, e) =>
		   {
			   if (LazyLoadingEnabled)
			   {
				   Refresh();
			   }
			   else
			   {
				   LoadItems();
			   }
		   };
		}

		/// <summary>
		/// Replaces the collection rather than clearing it, so the list view keeps showing the old
		/// rows until LoadView rebinds when the response arrives.
		/// </summary>
		public void Refresh()
		{
			_section = 0;
			ElencoContatti = new ObservableCollection<CardData>();
			CanLoadMore = true;
			LoadItems();
		}
		public static object itemLocker = new object();
		/// <summary>
		/// An empty ricerca leaves the "ricerca" parameter out, so the server gets an unfiltered
		/// request. The whole request runs inside the CheckLogin callback.
		/// </summary>
		public void LoadItems(string ricerca = "")
		{


			GenericHelpers.CheckLogin(() =>
			{

				IsLoadingMore = true;
				loadingItems = true;
				var http = new HttpHelper();

				var values = new Dictionary<string, string>();

				values["action"] = "list";
				values["segmento"] = _section.ToString();
				if (ricerca != "")
				{
					values["ricerca"] = ricerca;
				}
				
				// The counter moves on before any response, so a failed request still advances to
				// the next segment.
				_section += 1;
				// lazy request
				http.Get<ContattiHttpResponse>("api_scancard.php", values,null, true);
				// Both busy flags are cleared before the response is inspected, so paging can
				// resume even after a server-side error.
				http.OnResult += (sender, e) => {

					var args = (HttpHelperEventArgs<ContattiHttpResponse>)e;
					var response = args.response;

					IsLoadingMore = false;
					loadingItems = false;
					if (response.Success == 1)
					{
						// The title shows num_contatti as sent by the server, not the number of
						// rows loaded so far.
						Title = "Elenco Contatti (" + response.num_contatti + ")";
						if (response.contatti != null && response.contatti.Count() > 0)
						{

							// A non-empty segment enables paging and appends its rows. An empty
							// segment stops paging, and if nothing was loaded at all, LoadView
							// clears the list.
							LazyLoadingEnabled = true;
							foreach (var client in response.contatti)
							{
								ElencoContatti.Add(client);
							}
							LoadView();
						}
						else
						{
							CanLoadMore = false;
							LazyLoadingEnabled = false;
							LoadView();
						}

					}
					else
					{
						DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok");
					}



				};
				// Resets the busy flags so scrolling can retry, though _section has already been
				// advanced.
				http.OnError += (sender, e) => {

					IsLoadingMore = false;
					loadingItems = false;
					Prometheus.DisplayUnknownError(e);
				};
			});
		}
		private bool loadingItems { get; set; }
		/// <summary>
		/// Proxies the app-wide Prometheus.AppIsLoading flag, so setting it affects the global
		/// loading state, not just this page.
		/// </summary>
		public bool IsLoadingMore
		{
			get => Prometheus.AppIsLoading;
			set => Prometheus.AppIsLoading = value;
		}

		void LoadView()
		{
			if (ElencoContatti != null && ElencoContatti.Count > 0)
			{
				// Clearing ItemsSource before reassigning makes the list view bind afresh even
				// when the same collection instance is given again.
				listView.ItemsSource = null;
				DataSource = ElencoContatti;
				listView.ItemsSource = DataSource = ElencoContatti;
			}
			else
			{
				listView.ItemsSource = null;
				DataSource = null;
			}
		}

		/// <summary>
		/// Clearing SelectedItem at the end raises this handler again with no selection, and the
		/// null check makes that second call do nothing.
		/// </summary>
		void CellSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// don't do anything if we just de-selected the row
			if (listView.SelectedItem != null)
			{
				if (listView.SelectedItem is CardData)
				{
					HandleClientSelected((CardData)e.SelectedItem);
				}
			}
			// de-select the row
			listView.SelectedItem = null;
		}
		#region contact feature
		/// <summary>
		/// Builds a dynamic action sheet. Labels for phones, e-mails and sites map to handlers in
		/// ConvertAction, and each handler removes its prefix from the chosen label to recover the
		/// value. A duplicate label, such as the same number listed twice, keeps a single handler.
		/// Fixed entries fall through to the switch, and Chiudi or a dismissal matches nothing.
		/// </summary>
		async void OpenMenuCliente(CardData client)
		{
			Dictionary<string, Action<string>> ConvertAction = new Dictionary<string, Action<string>>();
			List<string> menuItems = new List<string>();
			menuItems.Add("Aggiungi ai contatti"); menuItems.Add("Dettagli");
			if (client.phones != null && client.phones.Count > 0)
			{
				foreach (var phone in client.phones)
				{
					menuItems.Add("Chiama " + phone.number);
					ConvertAction["Chiama " + phone.number] = (action) => Chiama(action);
				}
			}
			if (client.emails != null && client.emails.Count > 0)
			{
				foreach (var email in client.emails)
				{
					menuItems.Add("Scrivi a " + email.address);
					ConvertAction["Scrivi a " + email.address] = (action) => EmailA(action);
				}
			}
			if (client.websites != null && client.websites.Count > 0)
			{
				foreach (var site in client.websites)
				{
					menuItems.Add("Apri " + site.url);
					ConvertAction["Apri " + site.url] = (action) => ApriSito(action);
				}
			}
			menuItems.Add("Elimina");
			var action = await DisplayActionSheet("Scegli un'opzione", "Chiudi", null, menuItems.ToArray());
			if (action != null && ConvertAction.ContainsKey(action))
			{
				ConvertAction[action](action);
				return;
			}
			switch (action)
			{

				case "Aggiungi ai contatti":
					// Hands the whole card to the platform IAddContact implementation resolved
					// through DependencyService.
					DependencyService.Get<IAddContact>().AddContactData(client);
					break;
				case "Dettagli":
					VisContact(client);
					break;

				case "Elimina":
					DeleteContact(client.id);
					break;

			}
		}
		/// <summary>
		/// Opens ScanCardEdit in "view" mode inside a modal navigation page. Closing it or the
		/// editor's OnNewOne event reloads the list from segment 0.
		/// </summary>
		private async void VisContact(CardData contatto)
		{
			var title = "Dettagli Contatto";

			var page = new ScanCardEdit(contatto, "view", "",contatto.id)
			{
				Title = title
			};

			page.isModal = true;

			page.OnModalClosed += (sender1, e1) =>
			{
				Refresh();
			};
			page.OnNewOne += (sender1, e1) =>
			{
				Refresh();
			};
			var navPage = new Valsaria.UI.Pages.NavigationPage(page)
			{
				BarBackgroundColor = Configs.MainColors[0],
				BarTextColor = Configs.TextColors[0]
			};

			navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
					global::Prometheus.Navigation.ControllerPage.CloseModalPage();
				});
			}));
			await global::Prometheus.Navigation.ControllerPage.OpenModalPageAsync(navPage);
			// Registers the navigation page as the custom controller page once it is open; the
			// Chiudi toolbar item resets that registration before closing the modal.
			global::Prometheus.Navigation.ControllerPage.SetCustomControllerPage(navPage);
		}
		/// <summary>
		/// Runs only when the confirmation returns true. A successful delete reloads the list from
		/// segment 0, and a failure shows the server's error text.
		/// </summary>
		private async void DeleteContact(string id_contatto)
		{
			var reset = await Prometheus.DisplayAlert("Elimina contatto", "Confermi l'operazione?", "Ok", "Annulla", Valsaria.Utils.AlertKind.Generic);
			if (reset == true)
			{
				IsLoading = true;
				var http = new HttpHelper();

				var values = new Dictionary<string, string>();

				values["action"] = "delete";
				values["id_contatto"] = id_contatto;
				 
				http.Get<ContattiHttpResponse>("api_scancard.php", values, null, true);
				http.OnResult += (sender, e) => {

					var args = (HttpHelperEventArgs<ContattiHttpResponse>)e;
					var response = args.response;

					if (response.Success == 1)
					{
						IsLoading = false;
						Refresh();
					}
					else
					{
						IsLoading = false;
						DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok");
					}

				};
				http.OnError += (sender, e) => {
					IsLoading = false;
					Prometheus.DisplayUnknownError(e);
				};
			}
		}
		#endregion

		private void Chiama(string number)
		{
			// Receives the whole menu label. Removing the prefix leaves the number, so "Chiama
			// 0123" dials "0123". Replace removes every occurrence of the prefix, not only the
			// leading one.
			Xamarin.Essentials.PhoneDialer.Open(number.Replace("Chiama ", ""));
		}
		private void EmailA(string address)
		{
			Xamarin.Essentials.EmailMessage message = new Xamarin.Essentials.EmailMessage
			{
				To = new List<string> { address.Replace("Scrivi a ","") }
			};
			Xamarin.Essentials.Email.ComposeAsync(message);
		}
		private void ApriSito(string address)
		{
			address = address.Replace("Apri ", "");
			if ((!address.Contains("http") && !address.Contains("https")))
			{
				address = "http://" + address;
			}

			try
			{
				Device.OpenUri(new Uri(address));
			}
			catch (Exception e)
			{

				Prometheus.DisplayUnknownError(e);
			}
		}
		async void HandleClientSelected(CardData client)
		{
			if (client != null)
			{
			   
					// open menu
					OpenMenuCliente(client);
			 
				 
			   
			}
		}

		/// <summary>
		/// Only a cleared search box reloads the unfiltered list from segment 0; typed text waits
		/// for the search button.
		/// </summary>
		void SearchTextChanged(object sender, TextChangedEventArgs e)
		{
			string searched = e.NewTextValue;
			if (searched == null || searched.Length == 0)
			{
				_section = 0;
				ElencoContatti = new ObservableCollection<CardData>();
				CanLoadMore = true;
				LoadItems("");
			}

		}
		/// <summary>
		/// Loads segment 0 filtered by the text, with CanLoadMore false so scrolling never pages
		/// through search results.
		/// </summary>
		void Handle_SearchButtonPressed(object sender, EventArgs e)
		{
			SearchBar.Unfocus();
			string searched = SearchBar.Text;
			if (searched != null && searched.Length > 0)
			{
				_section = 0;
				ElencoContatti = new ObservableCollection<CardData>();
				CanLoadMore = false;
				LoadItems(searched);
			}
		}

		/// <summary>
		/// Takes a camera photo saved under "Receipts" with a UTC timestamp name. A cancelled
		/// capture returns null and does nothing, and any exception is shown as an unknown error.
		/// </summary>
		public async void ChoosePic()
		{
			MediaFile file = null;
			try
			{
				var options = new Plugin.Media.Abstractions.StoreCameraMediaOptions
				{
					Directory = "Receipts",
					Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss_fff}.jpg",
					CompressionQuality = 92,
					PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
					SaveMetaData = true
				};

				MediaFile _file = null;
				_file = (await CrossMedia.Current.TakePhotoAsync(options));
				file = _file;

				if (file != null)
					HandleFileSelection(file.GetStream(), file.Path);
				 

			}
			catch (Exception e)
			{

				await Prometheus.DisplayUnknownError(e);
			}
		}

		/// <summary>
		/// Copies the stream into memory on the main thread. It rejects an empty result and
		/// anything over 20,000,000 bytes before uploading under the last path segment as the file
		/// name.
		/// </summary>
		private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
		{
			Device.BeginInvokeOnMainThread(() =>
			{

				var stream = mediaFileStream;
				byte[] fileBytes;
				using (var ms = new MemoryStream())
				{
					stream.CopyTo(ms);
					fileBytes = ms.ToArray();
				}

				if (fileBytes == null || fileBytes.Length == 0)
				{
					Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
					return;
				}
				if (fileBytes.Length > 20000000)
				{
					Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
					return;
				}


				UploadImage(fileBytes, GetFileNameFromPath(mediaFilePath));
			});
		}
	   
		/// <summary>
		/// IsLoading is set before the work is queued on the main thread. The photo goes as
		/// multipart field "media" with action "send_foto".
		/// </summary>
		public void UploadImage(byte[] upfilebytes,string filename)
		{
			IsLoading = true;
			Device.BeginInvokeOnMainThread(async () =>
			{


				try
				{
					await Task.Delay(100);

					var values = new Dictionary<string, string>();

					values["action"] = "send_foto";
					var file = new KeyValuePair<string, Valsaria.Utils.FileByteStream>("media", new Valsaria.Utils.FileByteStream() { FileName = filename, ByteStream = upfilebytes });
					var http = new HttpHelper();
					http.MultipartPost<ScanCardHttpResponse>("api_scancard.php", values, file, null);

					http.OnResult += async (sender, e) => {

						IsLoading = false;

						var args = (HttpHelperEventArgs<ScanCardHttpResponse>)e;
						var response = args.response;

						if (response.Success == 1)
						{
							// The editor opens only when card_data has a non-empty first and last
							// name and at least one phone; otherwise the user gets a read-failure
							// alert.
							if (response.card_data != null && !string.IsNullOrEmpty(response.card_data.firstName) && !string.IsNullOrEmpty(response.card_data.lastName) && response.card_data.phones != null && response.card_data.phones.Count > 0)
							{
								var title = "Salva il contatto";

								// Opens in "edit" mode with the returned image and no id. Only
								// OnNewOne refreshes the list, so closing without saving leaves it
								// unchanged.
								var page = new ScanCardEdit(response.card_data, "edit", response.image, null)
								{
									Title = title
								};
								page.isModal = true;

								page.OnModalClosed += (sender1, e1) =>
								{

								};
								page.OnNewOne += (sender1, e1) =>
								{
									Refresh();
								};
								var navPage = new Valsaria.UI.Pages.NavigationPage(page)
								{
									BarBackgroundColor = Configs.MainColors[0],
									BarTextColor = Configs.TextColors[0]
								};

								navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
										global::Prometheus.Navigation.ControllerPage.CloseModalPage();
									});
								}));
								await global::Prometheus.Navigation.ControllerPage.OpenModalPageAsync(navPage);
								global::Prometheus.Navigation.ControllerPage.SetCustomControllerPage(navPage);
								
							}
							else
							{

								await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), "Non sono riuscito a leggere il biglietto da visita", Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);

							}
						}
						else
						{


							await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);

						}

					};
					http.OnError += async (sender, e) => {
						IsLoading = false;
						await Prometheus.DisplayUnknownError(e);
					};

				}
				catch (Exception e)
				{
					IsLoading = false;
				}

			});

		}

		public static ImageSource ByteToImageSource(byte[] imageData)
		{
			// The factory lambda creates a new MemoryStream on every call, so the image source can
			// be read more than once.
			ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(imageData));
			return imageSource;

		}
		private string GetFileNameFromPath(string path)
		{
			// Splits on '/' only; a path without a slash comes back whole.
			var splitted = path.Split('/');
			return splitted.Last();
		}

		public void OnMediaPicked(PickerMediaFile pickerMediaFile)
		{
		}

		/// <summary>
		/// Asks for confirmation once for the whole batch. If accepted, each file is opened
		/// read-only and goes through the same size checks and upload as a camera photo.
		/// </summary>
		public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				var acceptAlert = await Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("SendinFileTitle"), global::Prometheus.Resources.Strings.Get("SendinFileConfirm"), FirstTheme.Resources.Strings.Get("Send"), Valsaria.Resources.Strings.Get("Cancel"), Valsaria.Utils.AlertKind.Undefined);
				if (acceptAlert == false)
				{
					return;
				}

				foreach (var pickerItem in pickerMediaFiles)
				{
					var filePath = pickerItem.Path;
					HandleFileSelection(new FileStream(filePath, FileMode.Open, FileAccess.Read), filePath);
				}
				 
			});
		}
	}

}
