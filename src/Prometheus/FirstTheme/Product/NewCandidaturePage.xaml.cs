/*
 * Lists the current user's candidatures, either a list given by the caller or one fetched from the
 * server. DidAppear decides which: a given list is shown on every appearance, and otherwise the
 * first appearance fetches and later ones re-bind the list already held. LoadView switches between
 * the list and a courtesy view when there is nothing to show.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using static Prometheus.Core.Utils.HttpHelper;
using Strings = Prometheus.Resources.Strings;
using ValsariaStrings = Valsaria.Resources.Strings;

namespace Prometheus.FirstTheme.Product
{
	public partial class NewCandidaturePage : LoadingPage, IRefreshablePage
	{
		List<Candidatura> Candidature { get; set; }
		public bool ReloadFlag { get; set; } = true;

		ContentView NothingToShowContent { get; set; }

		public NewCandidaturePage(List<Candidatura> reservations = null)
        {
			InitializeComponent();

			Title = "Le mie Candidature";

			// The reservations argument is captured, so a page built with a list never fetches.
			// ReloadFlag limits the fetch to the first appearance unless another class sets it
			// back to true.
			DidAppear += async (sender, args) =>
			{
				if(reservations != null)
				{
					Candidature = reservations;
					LoadView();
				}
				else if (ReloadFlag)
				{
					ReloadFlag = false;
					Refresh();
				}
				else
				{
					RefreshListView();
				}
				
			};
		}

		#region Refreshable

		public void Refresh()
		{
			IsLoading = true;

			var get_params = new Dictionary<string, string>();
			get_params.Add("action", "get_candidature");

			var req = new HttpHelper();
			req.Get<CandidatureListHttpResponse>("api_quatarel.php", get_params);
			req.OnResult += async (sender, e) =>
			{
				var args = e as HttpHelperEventArgs<CandidatureListHttpResponse>;
				var response = args.response;
				IsLoading = false;
				if (response.Success == 1)
				{
					Candidature = response.candidature;

					// Gives each item a reference back to this page.
					foreach (Candidatura f in Candidature)
					{
						f.page = this;
					}

					LoadView();
				}
				else
				{
					await Prometheus.DisplayAlert(ValsariaStrings.Get("Error"), response.Error, ValsariaStrings.Get("Close"), AlertKind.Error);
					// For the need_refresh error code the request is retried 200 ms after the
					// alert is closed. This repeats as long as the server keeps returning that
					// code.
					if (response.ErrorCode == "need_refresh")
					{
						await System.Threading.Tasks.Task.Delay(200);
						Refresh();
					}
				}


			};
			req.OnError += async (sender, e) =>
			{
				IsLoading = false;
				await Prometheus.DisplayUnknownError(e);
			};

		}
		void RefreshListView()
		{
			// Clearing ItemsSource first makes the list read the same collection again when
			// LoadView assigns it.
			listView.ItemsSource = null;
			LoadView();
		}

		void LoadView()
		{
			// A null or empty list shows the courtesy view in place of the list.
			if (Candidature == null || Candidature.Count == 0)
			{
				ShowCourtesyMessage();
				return;
			}
			else
			{
				HideCourtesyMessage();
			}


			listView.ItemsSource = Candidature;
			try
			{
				Xamarin.Forms.DataTemplate dt = new Xamarin.Forms.DataTemplate(typeof(Core.CandidaturaCell));
				if (dt != null)
				{
					listView.ItemTemplate = dt;
				}
			}
			catch (System.Exception) { }
		}

		void CellSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
		}

		public void HideCourtesyMessage()
		{
			if (NothingToShowContent != null)
				NothingToShowContent.IsVisible = false;

			InnerContent = listView;
		}
		/// <summary>
		/// Blank arguments fall back to the NothingToShow text and sleep.png. A new view is built
		/// on each call, and its refresh button runs Refresh.
		/// </summary>
		public void ShowCourtesyMessage(string message = null, string imageSource = null, bool canRefresh = true)
		{
			if (string.IsNullOrWhiteSpace(message))
				message = FirstTheme.Resources.Strings.Get("NothingToShow");

			if (string.IsNullOrWhiteSpace(imageSource))
				imageSource = "sleep.png";

			NothingToShowContent = new ContentView();
			NothingToShowContent.IsVisible = true;

			var _courtesyView = new global::Prometheus.UtilityPages.Core.CourtesyView(message, imageSource, canRefresh);
			_courtesyView.RefreshClicked += (sender, e) => { Refresh(); };

			NothingToShowContent.Content = _courtesyView;

			InnerContent = NothingToShowContent;
		}

		#endregion
    }
}
