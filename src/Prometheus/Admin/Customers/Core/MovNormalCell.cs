/*
 * List cell whose action reverses a movement. After the user confirms, it posts undo_movimento
 * with the movement's id. On success it copies the returned credit and movement lists into the
 * customer held by the enclosing list's parent tab and asks that tab to reload.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

using Prometheus.Core.Entities;

using Prometheus.Core;
using Prometheus.Core.Utils;

using Prometheus.Admin.Customers.Core.Widgets;

namespace Prometheus.Admin.Customers.Core
{
	public partial class MovNormalCell : ViewCellSelectionStyleNone
	{

		public MovNormalCell()
		{
			InitializeComponent();
		}

		private async void DeleteRow(object sender, EventArgs e)
		{
			if (!await Prometheus.DisplayAlert("Storno Movimento", "Sei sicuro di voler stornare questo movimento?", "Storna", "Annulla"))
			{
				return;
			}

			// The movement arrives as the MenuItem's CommandParameter, so this handler only works
			// when raised by a MenuItem.
			Movimento current_mov = (Movimento)((MenuItem)sender).CommandParameter;

			Prometheus.AppIsLoading = true;

			HttpHelper http = new HttpHelper();
			http.Post<CreditChangedHttpResponse>("api_azienda_clienti_modifica.php", new Dictionary<string, string>
			{
				{ "action", "undo_movimento" }
			}, new Dictionary<string, string>
			{
				{ "id_movimento", current_mov.id },
			});

			http.OnResult += async (object sender2, EventArgs e2) =>
			{
				
				HttpHelperEventArgs<CreditChangedHttpResponse> context = (HttpHelperEventArgs<CreditChangedHttpResponse>)e2;
				CreditChangedHttpResponse response = context.response;

				Prometheus.AppIsLoading = false;
				if (response.Success == 1)
				{
					
					// If the cell is not inside a MoovmentListView with a ParentTab, a successful
					// reversal updates no local data.
					if (this.Parent != null && this.Parent is MoovmentListView && ((MoovmentListView)this.Parent).ParentTab != null) {

						ShowMoovmentTab _parentTab = ((MoovmentListView)this.Parent).ParentTab;

						_parentTab.CurrentCliente.valore_credito = response.valore_credito;
						_parentTab.CurrentCliente.crediti = response.crediti;
						_parentTab.CurrentCliente.movimenti = response.movimenti_updated;
						_parentTab.CurrentCliente.movimenti_crediti = response.movimenti_crediti_updated;

						_parentTab.RequestLoadView();

					}


				}
				else
				{
					await Prometheus.DisplayError(response.Error);
				}

			};

			// Network or parsing failures hide the loading indicator and show a generic error.
			http.OnError += (object sender2, Exception e2) =>
			{
				
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e2);

			};






		}
	}
}
