/*
 * Lists the user's credit movements under a "MOVIMENTI CREDITI" header. Each movement becomes a
 * MovView, or a MovDeletedView when it is marked Stornato, followed by a thin grey separator. When
 * there are no movements, the container is hidden rather than left empty.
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
	public partial class MoovmentCreditiTabWrapper : ContentView
	{
		public IscrittoCorso Iscritto { get; set; }
		public EventHandler MoovmentTabClicked { get; set; }

		NewAccountDetailPage _parentPage { get; set; }

		public string GiftCode { get; set; }
		public string AmmountTransferred { get; set; }
		public string TransferMessage { get; set; }

		public MoovmentCreditiTabWrapper (IscrittoCorso userData, NewAccountDetailPage parentPage)
		{
			InitializeComponent ();

			Iscritto = userData;
			_parentPage = parentPage;

			Lbl3.Text = "MOVIMENTI CREDITI";
			Separator.BackgroundColor = Configs.MainColors [0];

			// Cleared so only this user's movements appear.
			MovContainer.Children.Clear();

			// Both a null list and an empty list take the hidden-container branch.
			if (userData.movimenti_crediti != null && userData.movimenti_crediti.Count > 0)
			{
				foreach (var item in userData.movimenti_crediti)
				{
					// Reversed movements get their own view type so they can be shown apart from
					// normal entries.
					if (item.Stornato)
					{
						var movView = new MovDeletedView( item);
						MovContainer.Children.Add (movView);
					}
					else
					{
						var movView = new MovView(item);
						MovContainer.Children.Add (movView);
					}

					// A full-width StackLayout 0.5 units high stands in for a divider, so three
					// movements produce six children.
					StackLayout separator = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
					separator.BackgroundColor = Color.Gray;
					separator.HeightRequest = 0.5;


					MovContainer.Children.Add (separator);
				}
			}
			else
			{
				MovContainer.IsVisible = false;
			}
		}
	}
}
