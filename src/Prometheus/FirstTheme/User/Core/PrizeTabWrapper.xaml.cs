/*
 * Lists the prizes a user has won under a localized "premi_vinti" header. Each prize becomes a
 * MovView, the same view used for credit movements, followed by a grey separator half a unit high.
 * When the user has no prizes the container is hidden. The transfer-related string properties and
 * the click handler are only declared here and are never set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.Core;


using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using Valsaria.UI.Widgets;
using Prometheus.Core.Utils;
using Prometheus.Resources;

namespace Prometheus.FirstTheme.User.Core
{
	public partial class PrizeTabWrapper : ContentView
	{
		public IscrittoCorso Iscritto { get; set; }
		public EventHandler PrizeTabClicked { get; set; }

		NewAccountDetailPage _parentPage { get; set; }

		public string GiftCode { get; set; }
		public string AmmountTransferred { get; set; }
		public string TransferMessage { get; set; }

		public PrizeTabWrapper (IscrittoCorso userData, NewAccountDetailPage parentPage)
		{
			InitializeComponent ();

			Iscritto = userData;
			_parentPage = parentPage;

			premi_vinti.Text = Strings.Get("premi_vinti", null);
			Separator.BackgroundColor = Configs.MainColors [0];

			// Cleared so prizes from an earlier build do not pile up.
			PrizeContainer.Children.Clear();

			// A null or empty prize list hides the container instead of showing a blank area.
			if (userData.premi != null && userData.premi.Count > 0)
			{
				foreach (var item in userData.premi)
				{
					// Prizes are rendered with MovView, so a change to MovView also changes how
					// prizes look.
					var movView = new MovView(item);
					PrizeContainer.Children.Add (movView);

					// Each prize is followed by its own divider, so the list ends with a divider
					// after the last prize.
					StackLayout separator = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
					separator.BackgroundColor = Color.Gray;
					separator.HeightRequest = 0.5;


					PrizeContainer.Children.Add (separator);
				}
			}
			else
			{
				PrizeContainer.IsVisible = false;
			}
		}
	}
}
