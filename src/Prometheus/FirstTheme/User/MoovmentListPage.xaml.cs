/*
 * Shows one enrollee's balance and a list of their entries, in one of four modes chosen at
 * construction: "movimenti", "crediti", "tessera" or any other string, which falls through to the
 * prize list. The constructor sets the title, item template and colours once. Refresh runs each
 * time the page appears; it rebuilds the headline balance label and fills the shared
 * MoovmentContentView with either the list or a placeholder message. Selecting a coupon Movimento
 * hands it to MoovmentTab for sharing, and the selection is then cleared.
 */
using System;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
using Prometheus.FirstTheme.User.Core;
using Prometheus.Navigation;
using Valsaria.UI.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prometheus.Core.Utils;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.User
{
    public partial class MoovmentListPage : LoadingPage, ICustomerMoovmentPage, IRefreshablePage
	{

		public IscrittoCorso Iscritto { set; get; }

		/// <summary>
		/// Compared against the same three literals in both the constructor and Refresh; any other
		/// value selects the prize branch in both places.
		/// </summary>
		string _mode{set;get;}
		public MoovmentListPage(IscrittoCorso userData, string mode = "movimenti")
		{
			InitializeComponent();
			Iscritto = userData;
			_mode = mode;
            if (_mode == "movimenti")
            {
				Title = Strings.Get("mov_buono_spesa");
				MoovmenTitle.Text = Strings.Get("mov_buono_spesa").ToUpper();
				listView.ItemTemplate = new MoovmentDataTemplateSelector();
			}
            else if (_mode == "crediti")
            {
				Title = "Lista movimenti Crediti";
				MoovmenTitle.Text = "LISTA MOVIMENTI CREDITI";
				listView.ItemTemplate = new MoovmentDataTemplateSelector();
			}
            else if (_mode == "tessera")
            {
				Title = Strings.Get("mov_punti");
				MoovmenTitle.Text = Strings.Get("mov_punti").ToUpper();
				// Only "tessera" mode uses the card template; the other three modes share
				// MoovmentDataTemplateSelector.
				listView.ItemTemplate = new TesseraDataTemplateSelector();
			}
            else
            { 
				Title = Strings.Get("mov_premi_vinti");
				MoovmenTitle.Text = Strings.Get("mov_premi_vinti").ToUpper();
				listView.ItemTemplate = new MoovmentDataTemplateSelector();
			}

			// The system navigation bar is hidden, so leaving the page goes through GoBack or the
			// PopBack in Refresh.
			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // With a configured default colour, the background uses it and the texts take the
            // first main colour; otherwise the first main colour becomes the background and the
            // texts take the first text colour.
            if (Configs.IsDefaultColorSetted)
            {
				BackgroundColor = Configs.DefaultBGColor;
				BarButton.MainColor = Configs.MainColors[0];
				CreditoLabel.TextColor = Configs.MainColors[0];
				CustomerName.TextColor = Configs.MainColors[0];
				CreditoSubTitle.TextColor = Configs.MainColors[0];
				MoovmenTitle.TextColor = Configs.MainColors[0];
            }
            else
            {
				BackgroundColor = Configs.MainColors[0];
				BarButton.MainColor = Configs.TextColors[0];
				CreditoLabel.TextColor = Configs.TextColors[0];
				CustomerName.TextColor = Configs.TextColors[0];
				CreditoSubTitle.TextColor = Configs.TextColors[0];
				MoovmenTitle.TextColor = Configs.TextColors[0];
            }

			// Refresh runs on every appearance, not only the first, so the balance and list
			// reflect changes made to Iscritto while another page was on top.
			DidAppear += (sender, e) =>
			{
				Refresh();
			};
		}

		public void Refresh()
		{
            // Without an enrollee there is nothing to show, so the page pops itself and stops
            // before touching Iscritto.
            if(Iscritto == null)
            {
				ControllerPage.PopBack(true);
				return;
            }
			var user = Configs.GetCurrentUser();
			if (user != null) CustomerName.Text = user.nome_utente + " " + user.cognome_utente;
			if (_mode == "tessera")
			{
				// Defaults to "0" when there is no card or its points string is null or blank.
				string punti = "0";
				if (Iscritto.tessera_fidelity != null && !string.IsNullOrWhiteSpace(Iscritto.tessera_fidelity.punti)) punti = Iscritto.tessera_fidelity.punti;
				// A large number span followed by a smaller localized points span forms the
				// headline, e.g. "120" at size 45 then the points label at size 15.
				var prev = new Span() { Text = punti, FontSize = 45 };
				var next = new Span() { Text = " " + Strings.Get("punti"), FontSize = 15 };
				var formattedString = new FormattedString();
				formattedString.Spans.Add(prev);
				formattedString.Spans.Add(next);
				CreditoLabel.FormattedText = formattedString;
				// Card name and number are written only when a card exists; otherwise the subtitle
				// keeps whatever text it already had.
				if (Iscritto.tessera_fidelity != null)
				{
					CreditoSubTitle.Text = Strings.Get("tessera") + ": " + Iscritto.tessera_fidelity.nome.ToUpper() + "\n" + Strings.Get("numero") + " " + Iscritto.tessera_fidelity.numero;
				}
				// The list view is put back into the content view each time because
				// SetCourtesyLabel may have replaced it on an earlier refresh.
				if (Iscritto.tessera_fidelity_movimenti != null && Iscritto.tessera_fidelity_movimenti.Count > 0)
				{
					MoovmentContentView.Content = listView;
					listView.ItemsSource = Iscritto.tessera_fidelity_movimenti;
				}
				else
				{
					SetCourtesyLabel();
				}
			}
			else if (_mode == "movimenti")
			{
				var prev = new Span() { Text = Prometheus.NumberFormat(Iscritto.valore_credito), FontSize = 45 };
				var next = new Span() { Text = " "+Configs.Valuta, FontSize = 20 };
				var formattedString = new FormattedString();
				formattedString.Spans.Add(prev);
				formattedString.Spans.Add(next);
				CreditoLabel.FormattedText = formattedString;
				CreditoSubTitle.Text = Strings.Get("valore_buono");
				if (Iscritto.movimenti != null && Iscritto.movimenti.Count > 0)
				{
					MoovmentContentView.Content = listView;
					listView.ItemsSource = Iscritto.movimenti;
				}
				else
				{
					SetCourtesyLabel();
				}
			}else if(_mode == "crediti")
            {
				// Credits are shown as a bare number, with no currency span, unlike the voucher
				// modes.
				var prev = new Span() { Text = Prometheus.NumberFormat(Iscritto.crediti), FontSize = 45 };
				var formattedString = new FormattedString();
				formattedString.Spans.Add(prev);
				CreditoLabel.FormattedText = formattedString;
				CreditoSubTitle.Text = "Crediti";
				if (Iscritto.movimenti_crediti != null && Iscritto.movimenti_crediti.Count > 0)
				{
					MoovmentContentView.Content = listView;
					listView.ItemsSource = Iscritto.movimenti_crediti;
				}
				else
				{
					SetCourtesyLabel();
				}
			}
			else
			{

				// Prize mode shows the same voucher value and currency as "movimenti" but lists
				// Iscritto.premi.
				var prev = new Span() { Text = Prometheus.NumberFormat(Iscritto.valore_credito), FontSize = 45 };
				var next = new Span() { Text = " " + Configs.Valuta, FontSize = 20 };
				var formattedString = new FormattedString();
				formattedString.Spans.Add(prev);
				formattedString.Spans.Add(next);
				CreditoLabel.FormattedText = formattedString;
				CreditoSubTitle.Text = Strings.Get("valore_buono");
				if (Iscritto.premi != null && Iscritto.premi.Count > 0)
				{
					MoovmentContentView.Content = listView;
					listView.ItemsSource = Iscritto.premi;
				}
				else
				{
					SetCourtesyLabel();
				}
			}
			
		}
		void GoBack(object sender, EventArgs e)
		{
			ControllerPage.PopBack(true);
		}
		/// <summary>
		/// Replaces the list in MoovmentContentView with a centered, bold, silver "no_mov" message
		/// on a white panel; the list view stays a field and Refresh restores it when entries
		/// exist.
		/// </summary>
		void SetCourtesyLabel()
		{
			var ContentView = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(20),
				BackgroundColor = Color.White,
			};
			var l = new Label()
			{
				Text = Strings.Get("no_mov"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Silver,
				FontAttributes = FontAttributes.Bold,
				FontSize = 20
			};
			ContentView.Children.Add(l);
			MoovmentContentView.Content = ContentView;
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
            // Only Movimento rows flagged IsCoupon trigger sharing; rows of other types are
            // ignored.
            if(listView.SelectedItem!=null && listView.SelectedItem is Movimento)
            {
				var t = (Movimento)listView.SelectedItem;
                if (t.IsCoupon)
                {
					MoovmentTab.ShareMoovment(t);
				}
			}
			// Clearing the selection lets the same row be tapped again; this raises ItemSelected
			// once more with no item, which the null check above ignores.
			listView.SelectedItem = null;
		}
	}
}
