/*
 * Builds an account-area panel for a `TesseraFidelity`, plus the list cells and template selectors
 * used to show its movements. The constructor stores the card, the owning `NewAccountDetailPage`,
 * the member (`IscrittoCorso`) and the movement list, then calls `LoadView` once to fill every
 * label and container from them. `LoadView` covers multilevel cashback text and friends, prize
 * views, subtitle dates, a second-card offer, the join button and the movement rows. The catalogue
 * handlers open `PremioListPage` modally, and `SendRequest` posts a join action after
 * confirmation. Both paths call the parent page's `LoadIscrittiCorsi` so the account data reloads
 * after a change.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product;
using Prometheus.Navigation;

namespace Prometheus.FirstTheme.User.Core
{
	public partial class MovNormalCellNoAction : Valsaria.UI.Widgets.ViewCellSelectionStyleNone
	{
		/// <summary>
		/// Plain movement cell; all layout comes from the XAML that `InitializeComponent` loads.
		/// </summary>
		public MovNormalCellNoAction()
		{
			InitializeComponent();
		}
	}

	/// <summary>
	/// Picks the cell for a `Movimento`: reversed ones (`Stornato`) get `MovDeletedCell` and all
	/// others get `MovNormalCellNoAction`.
	/// </summary>
	public class MoovmentDataTemplateSelector : DataTemplateSelector
	{
        private readonly DataTemplate MovCellNormalNoActionTemplate;
        private readonly DataTemplate MovCellDeletedTemplate;

        /// <summary>
        /// Both templates are built once here, so every call returns one of two shared instances
        /// rather than allocating a template per item.
        /// </summary>
        public MoovmentDataTemplateSelector()
        {
            this.MovCellNormalNoActionTemplate = new DataTemplate(typeof(MovNormalCellNoAction));
            this.MovCellDeletedTemplate = new DataTemplate(typeof(MovDeletedCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var movimento = item as Movimento;
            // Any item that is not a `Movimento`, including null, gets no template.
            if (movimento == null)
            {
                return null;
            }

            if (movimento.Stornato)
            {
                return this.MovCellDeletedTemplate;
            }else{
                return this.MovCellNormalNoActionTemplate;
            }
        }
    }

    /// <summary>
    /// Returns the same `TesseraMovNormal` template for every item, whatever its type.
    /// </summary>
    public class TesseraDataTemplateSelector : DataTemplateSelector
	{
        private readonly DataTemplate MovCellNormalTemplate;

        public TesseraDataTemplateSelector()
        {
            this.MovCellNormalTemplate = new DataTemplate(typeof(TesseraMovNormal));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return this.MovCellNormalTemplate;
        }
    }

	public partial class TesseraFidelityView : ContentView
	{
		/// <summary>
		/// Card being displayed; when null, `LoadView` returns before filling anything.
		/// </summary>
		private TesseraFidelity _tessera_fidelity { get; set; }
		private NewAccountDetailPage _parentPage { get; set; }
        /// <summary>
        /// True when the member already holds a card; together with the activity card's id it
        /// decides whether the new-card offer and join button appear.
        /// </summary>
        private bool _hasTessera { get; set; }
        private List<TesseraMovimento> _movimenti { get; set; }

        public EventHandler MoovmentTabClicked { get; set; }
        /// <summary>
        /// Member whose cashback levels, referred friends and activity card drive the optional
        /// sections; may be null, which hides them.
        /// </summary>
        private IscrittoCorso _iscritto { get; set; }

		public TesseraFidelityView(TesseraFidelity tessera_fidelity, NewAccountDetailPage parentPage, bool hasTessera, List<TesseraMovimento> movimenti, IscrittoCorso iscritto)
		{
			InitializeComponent();
			this._tessera_fidelity = tessera_fidelity;
			this._parentPage = parentPage;
            this._hasTessera = hasTessera;
            this._movimenti = movimenti;
            this._iscritto = iscritto;

            // Set before `LoadView`, so the button is styled even when the card is null and
            // loading stops early.
            this.CollectionButton.Text = "CATALOGO PREMI";
            this.CollectionButton.BackgroundColor = Configs.MainColors[0];
            this.CollectionButton.TextColor = Configs.TextColors[0];

			this.LoadView();
        }
        
		private void LoadView()
		{
			// With no card every label keeps its XAML default, and the invite handler is not
			// attached.
			if (_tessera_fidelity == null) return;

            this.mov_tessera.Text = global::Prometheus.Resources.Strings.Get("mov_tessera").ToUpper();

            this.Separator.BackgroundColor = Configs.MainColors[0];
            this.SeparatorT.BackgroundColor = Configs.MainColors[0];
            this.SeparatorC.BackgroundColor = Configs.MainColors[0];

            this.TesseraDescription.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("tessera_desc");
            // A blank or whitespace-only description hides the activity description label instead
            // of leaving an empty gap.
            if (!string.IsNullOrWhiteSpace(_tessera_fidelity.descrizione))
            {
                this.TesseraActivityDescription.Text = _tessera_fidelity.descrizione;
            }else{
                this.TesseraActivityDescription.IsVisible = false;
            }

            // The multilevel cashback block needs the feature flag, a member and at least one
            // level; otherwise the whole container is hidden.
            if (Configs.HasCashBackMultilivello && this._iscritto != null && this._iscritto.cashback_livelli != null && this._iscritto.cashback_livelli.Count > 0)
            {
                var livelli_formatted = new FormattedString();

                // Each span picks a font per platform: iOS takes the font name, Android the asset
                // path with a `#name` suffix, and any other platform gets null and falls back to
                // the default font. Text spans alternate between regular and bold, all at size 13.
                livelli_formatted.Spans.Add(new Span() { Text = global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_1") + " ", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)) });
                livelli_formatted.Spans.Add(new Span() { Text = global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_2"), FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)) });
                livelli_formatted.Spans.Add(new Span() { Text = ". " + global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_3") + "\n\n", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)) });
                livelli_formatted.Spans.Add(new Span() { Text = global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_4") + "\n", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)) });
                livelli_formatted.Spans.Add(new Span() { Text = global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_5") + "\n\n", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)) });
                livelli_formatted.Spans.Add(new Span() { Text = global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_6") + "\n", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)) });
                livelli_formatted.Spans.Add(new Span() { Text = global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_7") + "\n\n", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)) });

                // One bold/regular pair per level; for example `livello` 2 with `punti_punto` 5
                // renders "2° " + `multilivello_8` + ": " in bold, then "5 " + `multilivello_9`
                // and a newline.
                foreach (CashbackLivello item in this._iscritto.cashback_livelli)
                {
                    livelli_formatted.Spans.Add(new Span() { Text = item.livello + "° " + global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_8") + ": ", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)) });
                    livelli_formatted.Spans.Add(new Span() { Text = item.punti_punto + " " + global::Prometheus.FirstTheme.Resources.Strings.Get("multilivello_9") + "\n", FontSize = 13, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)) });
                }

                this.CashBackDescription.FormattedText = livelli_formatted;

                // The friends list is built only inside the multilevel branch, so members without
                // levels never see it even if they have referred users.
                if (this._iscritto != null && this._iscritto.cashback_iscritti != null && this._iscritto.cashback_iscritti.Count > 0)
                {
                    StackLayout main_content = new StackLayout();
                    main_content.Padding = 0;
                    main_content.Spacing = 0;
                    main_content.BackgroundColor = Color.White;

                    // Each referred user becomes one `AmicoView` stacked on a white, unpadded
                    // background, with no spacing between rows.
                    foreach (global::Prometheus.Core.Entities.User amico in this._iscritto.cashback_iscritti)
                    {
                        main_content.Children.Add(new AmicoView(amico));
                    }

                    this.FriendsContent.Content = main_content;
                }

            }else{

                this.MultiLivContainer.IsVisible = false;
            }

            // Cleared first so the stack holds only the prizes of this card.
            this.PremiView.Children.Clear();

            if (this._tessera_fidelity.premi != null && this._tessera_fidelity.premi.Count > 0)
            {
                foreach (Premio item in this._tessera_fidelity.premi)
                {
                    var view_premio = new PremioView(item);

                    // A prize view that reports a refresh makes the parent page reload the
                    // member's data.
                    view_premio.ItemRefreshed += (sender, args) => {
                        this._parentPage.LoadIscrittiCorsi();
                    };

                    // A prize is highlighted only when both parsed values are non-negative and the
                    // points reach the threshold. For example, 120 points against a 100 threshold
                    // qualifies, while 80 does not.
                    if (item.SogliaParsed >= 0 && this._tessera_fidelity.PuntiParsed >= 0 && this._tessera_fidelity.PuntiParsed >= item.SogliaParsed){

                        // "0000-00-00" counts as no collection deadline, so the prize stays
                        // selectable. Otherwise the deadline must not have passed yet. Any other
                        // string that `DateTime.Parse` cannot read throws here.
                        if (this._tessera_fidelity.data_premi == "0000-00-00" || DateTime.Parse(this._tessera_fidelity.data_premi) >= DateTime.Now)
                        {
                            view_premio.IsSelected = true;
                        }
                    }

                    this.PremiView.Children.Add(view_premio);

                }
            }

            // A promo text replaces the default points subtitle and is shown in red. Otherwise the
            // subtitle states `euro_punti` through `NumberFormat` between the `tessera_1` and
            // `tessera_2` strings.
            if (!string.IsNullOrWhiteSpace(this._tessera_fidelity.promo))
            {
                this.TesseraSubtitle.TextColor = Color.Red;
                this.TesseraSubtitle.Text = this._tessera_fidelity.promo;
            }else{
                this.TesseraSubtitle.Text = "* " + global::Prometheus.FirstTheme.Resources.Strings.Get("tessera_1") + " " + Prometheus.NumberFormat(this._tessera_fidelity.euro_punti, true) + " " + global::Prometheus.FirstTheme.Resources.Strings.Get("tessera_2");
            }
				
            // Expiry and prize-collection dates are appended on new lines as dd/MM/yyyy and
            // skipped when they hold the zero date.
            if(this._tessera_fidelity.data_scadenza != "0000-00-00"){
				this.TesseraSubtitle.Text += "\n" + global::Prometheus.FirstTheme.Resources.Strings.Get("tessera_3") + ": " + DateTime.Parse(this._tessera_fidelity.data_scadenza).ToString("dd/MM/yyyy");
			}
				
            if(this._tessera_fidelity.data_premi != "0000-00-00"){
				this.TesseraSubtitle.Text +=  "\n" + global::Prometheus.FirstTheme.Resources.Strings.Get("ritiro_premio") + ": " + DateTime.Parse(this._tessera_fidelity.data_premi).ToString("dd/MM/yyyy");
			}

            // Offers the activity's card when the member holds a card whose id differs from it,
            // showing its name in upper case, its description and a second catalogue button.
            if(this._hasTessera && this._iscritto != null && this._iscritto.tessera_fidelity_activity != null && this._iscritto.tessera_fidelity.id != this._iscritto.tessera_fidelity_activity.id){
                this.TesseraName.IsVisible = true;
                this.TesseraName.Text = "Nuova Tessera: " + this._iscritto.tessera_fidelity_activity.nome.ToUpper();

                this.TesseraDesc.IsVisible = true;
                this.TesseraDesc.Text = this._iscritto.tessera_fidelity_activity.descrizione;

                this.Separator.IsVisible = true;
                this.CollectionButtonNew.IsVisible = true;

                this.CollectionButtonNew.Text = "CATALOGO PREMI";
                this.CollectionButtonNew.BackgroundColor = Configs.MainColors[0];
                this.CollectionButtonNew.TextColor = Configs.TextColors[0];
            }

            // The join button is hidden when there is no member or no activity card, or when the
            // held card already is the activity card. A member without a card (`_hasTessera`
            // false) and with an activity card sees it.
            if(this._iscritto == null || this._iscritto.tessera_fidelity_activity == null || (this._hasTessera && this._iscritto.tessera_fidelity.id == this._iscritto.tessera_fidelity_activity.id)){
                this.JoinButton.IsEnabled = false;
                this.JoinButton.IsVisible = false;
            }else{
                this.JoinButton.IsEnabled = true;
                this.JoinButton.IsVisible = true;
            }

            this.MovContainer.Children.Clear();

            // Each movement row is followed by a gray 0.5-high separator, including after the last
            // row. An empty or null list shows the no-movements container instead.
            if (this._movimenti != null && this._movimenti.Count > 0)
            {
                this.MovContainer.IsVisible = true;

                foreach (TesseraMovimento item in this._movimenti)
                {
                    var view_mov = new TesseraMovView(item);
                    this.MovContainer.Children.Add(view_mov);

                    var separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand};
                    separator.BackgroundColor = Color.Gray;
                    separator.HeightRequest = 0.5;
                    this.MovContainer.Children.Add(separator);

                }
            }else{
                this.MovContainer.IsVisible = false;
                this.NoMovContainer.IsVisible = true;
            }

            this.InviteButton.Text = global::Prometheus.FirstTheme.Resources.Strings.Get("invita_amico");
            this.InviteButton.MainColor = Configs.MainColors[0];

            // Attached once per `LoadView` run, which the constructor performs once.
            this.InviteButton.Clicked += (sender, e) => {
                Prometheus.InvitaAmico();
            };
		}

		/// <summary>
		/// Opens the catalogue for the displayed card inside a modal navigation page coloured with
		/// the theme. Closing reloads the parent only when the catalogue reports `Changed`, then
		/// resets and closes the modal on the main thread.
		/// </summary>
		private async void OpenCollection(object s, EventArgs ev)
		{
            var detailPage = new PremioListPage(this._tessera_fidelity.id);
            detailPage.Title = "Catalogo Premi";
            detailPage.isModal = true;

            var navPage = new Valsaria.UI.Pages.NavigationPage(detailPage);
            navPage.BarBackgroundColor = Configs.MainColors[0];
            navPage.BarTextColor = Configs.TextColors[0];

            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {

                if(detailPage.Changed){
                    this._parentPage.LoadIscrittiCorsi();
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });
            }));

            await ControllerPage.OpenModalPageAsync(navPage);

            // The modal is registered as the custom controller page only after opening completes;
            // the close action resets that registration before closing.
            ControllerPage.SetCustomControllerPage(navPage);
		}

        /// <summary>
        /// Same flow as `OpenCollection` but for the activity's card id, reached through the second
        /// catalogue button shown only in the new-card branch.
        /// </summary>
        private async void OpenCollectionNew(object s, EventArgs ev)
        {
            var detailPage = new PremioListPage(this._iscritto.tessera_fidelity_activity.id);
            detailPage.Title = "Catalogo Premi";
            detailPage.isModal = true;

            var navPage = new Valsaria.UI.Pages.NavigationPage(detailPage);
            navPage.BarBackgroundColor = Configs.MainColors[0];
            navPage.BarTextColor = Configs.TextColors[0];

            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {

                if (detailPage.Changed)
                {
                    this._parentPage.LoadIscrittiCorsi();
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });
            }));

            await ControllerPage.OpenModalPageAsync(navPage);

            ControllerPage.SetCustomControllerPage(navPage);
        }

        /// <summary>
        /// Sends the `join_tessera` action, titled with the localized `join_tessera` string.
        /// </summary>
        private void JoinTessera(object s, EventArgs ev)
        {
            SendRequest("join_tessera", global::Prometheus.FirstTheme.Resources.Strings.Get("join_tessera"));
        }

		/// <summary>
		/// Asks for confirmation and returns at once on cancel. Otherwise it raises the app loading
		/// flag and posts `action` to `api_join_tessera_fidelity.php`.
		/// </summary>
		private async void SendRequest(string action, string alertTitle)
		{
			bool shouldContinue = await Prometheus.DisplayAlert(alertTitle, global::Prometheus.FirstTheme.Resources.Strings.Get("confirm_txt"), global::Prometheus.FirstTheme.Resources.Strings.Get("confirm"), global::Prometheus.FirstTheme.Resources.Strings.Get("annulla"), Valsaria.Utils.AlertKind.Generic);

			if (!shouldContinue) return;

			Prometheus.AppIsLoading = true;

			var helper = new global::Prometheus.Core.Utils.HttpHelper();

			helper.Post<Valsaria.Utils.HttpResponse>("api_join_tessera_fidelity.php",
				new System.Collections.Generic.Dictionary<string, string>()
				{
					{"action", action},
				});

			// Every outcome clears the loading flag first. `Success` equal to 1 shows a success
			// alert (`premio_success_1` for `collect_prize`, `premio_success_2` otherwise) and
			// then reloads the parent page. Any other value shows the server's error text.
			helper.OnResult += async (object sender, EventArgs e) =>
			{
				var response = ((Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e).response;

				Prometheus.AppIsLoading = false;

				if (response.Success == 1)
				{
                    if (action == "collect_prize")
                    {
                        await Prometheus.DisplayAlert(global::Prometheus.FirstTheme.Resources.Strings.Get("ottimo"), global::Prometheus.FirstTheme.Resources.Strings.Get("premio_success_1"), global::Prometheus.FirstTheme.Resources.Strings.Get("close"), Valsaria.Utils.AlertKind.Success);
                        this._parentPage.LoadIscrittiCorsi();
                    }else{
                        await Prometheus.DisplayAlert(global::Prometheus.FirstTheme.Resources.Strings.Get("ottimo"), global::Prometheus.FirstTheme.Resources.Strings.Get("premio_success_2"), global::Prometheus.FirstTheme.Resources.Strings.Get("close"), Valsaria.Utils.AlertKind.Success);
                        this._parentPage.LoadIscrittiCorsi();
                    }
				}
				else
				{
					Prometheus.DisplayError(response.Error);
				}
			};

			// Transport failures also clear the loading flag, then show the generic error built
			// from the exception.
			helper.OnError += (object sender, Exception e) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e);
			};
		}
	}
}
