/*
 * Builds one booked-product row from a ProdottoPrenotazione: picture, name, variant, codes, dates,
 * quantity, state, extra fields and price, hiding every label that has nothing to show. The
 * hosting page (cart, order or invite) and the confirming and canMoove flags decide whether the
 * selection box and the edit, delete and move buttons appear. The row reports back through its
 * EventHandler properties: SelectionChanged from the box, QtyChanged when the edit modal closes,
 * ItemDeleted after a successful delete call and MoveProd from the move button.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Resources;
using Prometheus.Navigation;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product.Core
{
    /// <summary>
    /// One booked product as the customer sees it in the cart, an order or an invite. In the
    /// cart it can be selected for payment, edited, moved to another course or deleted.
    /// </summary>
    public partial class PrenotazioneProdottoView : ContentView
    {
        public ProdottoPrenotazione CurrentProd { get; set; }
        /// <summary>
        /// Filled from id_prenotazione_prodotto; a non-empty value makes the row a gift row
        /// throughout: no selection box, no buttons and an Omaggio price.
        /// </summary>
        public string IdPrenotazioneProdottoOmaggio { get; set; }
        /// <summary>
        /// Kept only for bundle products, null otherwise.
        /// </summary>
        public string IdPrenotazioneProdottoBox { get; set; }

        public EventHandler ItemDeleted { get; set; }
        public EventHandler QtyChanged { get; set; }
        public EventHandler SelectionChanged { get; set; }
        public EventHandler MoveProd { get; set; }

        /// <summary>
        /// The first of the cart, order or invite page passed in; used only to show loading during
        /// a delete, and null when none was given.
        /// </summary>
        LoadingPage _parentPage { get; set; }

        /// <summary>
        /// Backed by the check box, so setting it raises SelectionChanged like a tap does.
        /// </summary>
        public bool IsSelected
        {
            get { return SelectCheck.IsChecked; }
            set { SelectCheck.IsChecked = value; }
        }

        public PrenotazioneProdottoView(ProdottoPrenotazione currentProd, NewCartPage cartPage, bool confirming, OrderDetailPage orderPage, bool canMoove, InvitoDetailPage invitoPage = null, List<MissingField> campi = null)
        {
            InitializeComponent();

            CurrentProd = currentProd;
            _parentPage = (LoadingPage)cartPage ?? (LoadingPage)orderPage ?? invitoPage;
            IdPrenotazioneProdottoOmaggio = currentProd.id_prenotazione_prodotto;
            IdPrenotazioneProdottoBox = currentProd.is_prodotto_box ? currentProd.id_prenotazioni_prodotti : null;

            // Checked before the handler is attached, so the initial value raises no
            // SelectionChanged, and rows whose box is hidden still count as selected.
            SelectCheck.IsChecked = true;
            // The box appears only in a confirming cart, and never for gifts or bundles.
            SelectCheck.IsVisible = cartPage != null && confirming && string.IsNullOrEmpty(IdPrenotazioneProdottoOmaggio) && !currentProd.is_prodotto_box;
            SelectCheck.CheckedChanged += (sender, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);

            // Only the first image is used.
            if (currentProd.images != null && currentProd.images.Count > 0)
                ProdImg.Source = currentProd.images[0].Preview;
            else
                ProdImg.IsVisible = false;

            // A code prefixes the name, e.g. codice "A1" and nome "Pizza" give "A1 Pizza"; bundles
            // also get the localized bundle title in front.
            var nome = string.IsNullOrWhiteSpace(currentProd.codice) ? currentProd.nome : $"{currentProd.codice} {currentProd.nome}";
            ProdLbl.Text = currentProd.is_prodotto_box ? $"{Strings.Get("box_prodotto_title")} {nome}" : nome;

            // The variant is shown only when it has a name different from the product's own.
            SetText(VariableLbl, currentProd.variante != null && !string.IsNullOrWhiteSpace(currentProd.variante.nome) && currentProd.variante.nome != currentProd.nome ? currentProd.variante.nome : null);
            SetText(CodPrenotazioneLbl, currentProd.codice_prenotazione);
            SetText(CouponLbl, string.IsNullOrWhiteSpace(currentProd.coupon) ? null : $"Coupon {currentProd.coupon}");
            SetText(DataLbl, GetDataText());

            // Falls back to the localized Amount caption; the ombrellone value, when present, goes
            // on a second line.
            var lblQta = string.IsNullOrEmpty(currentProd.dicitura_quantita) ? Strings.Get("Amount") : currentProd.dicitura_quantita;
            var qta = $"{lblQta}: {currentProd.qta}";
            if (!string.IsNullOrWhiteSpace(currentProd.ombrellone))
                qta += $"\n{Strings.Get("Ombrellone")}: {currentProd.ombrellone}";
            QuantityLbl.Text = qta;

            // The state is only worth showing once the order has left the cart.
            SetText(StatoLbl, cartPage == null && !string.IsNullOrWhiteSpace(currentProd.stato) ? currentProd.StatoText : null);
            // The colour is applied even when the label is hidden.
            StatoLbl.TextColor = currentProd.StatoColor;

            LoadFields(campi);

            // Gift rows show Omaggio; bundles and rows without a total hide the price.
            if (currentProd.omaggio || !string.IsNullOrEmpty(IdPrenotazioneProdottoOmaggio))
                PriceLbl.Text = Strings.Get("Omaggio");
            else if (currentProd.totale != null && !currentProd.is_prodotto_box)
                PriceLbl.Text = global::Prometheus.Prometheus.NumberFormat(currentProd.totale);
            else
                PriceLbl.IsVisible = false;

            // Invites are read only; gifts and bundle contents follow their main product. The cart
            // is always opened confirming and refreshes on ItemDeleted and QtyChanged, so its rows
            // keep their edit and delete buttons; elsewhere the checkout summary only selects.
            bool ownRow = invitoPage == null && string.IsNullOrEmpty(IdPrenotazioneProdottoOmaggio) && !currentProd.is_prodotto_box;
            EditButton.IsVisible = ownRow && (cartPage != null || !confirming) && currentProd.is_editable;
            DeleteButton.IsVisible = ownRow && (cartPage != null || !confirming) && currentProd.is_eraseable;
            MoveButton.IsVisible = ownRow && canMoove;
        }

        /// <summary>
        /// Blank or null text hides the label, so callers pass null to hide it.
        /// </summary>
        static void SetText(Label label, string text)
        {
            label.Text = text;
            label.IsVisible = !string.IsNullOrWhiteSpace(text);
        }

        string GetDataText()
        {
            // "0000-00-00" counts as no date, the same as a blank one.
            if (string.IsNullOrWhiteSpace(CurrentProd.data_servizio) || CurrentProd.data_servizio == "0000-00-00")
                return null;
            // A start date alone gives the data_servizio caption followed by dd/MM/yyyy and the
            // optional time; with an end date the result is two lines, From start and To end. Any
            // parse error returns null, which hides the date label.
            try
            {
                var inizio = DateTime.Parse(CurrentProd.data_servizio).ToString("dd/MM/yyyy");
                if (!string.IsNullOrWhiteSpace(CurrentProd.orario))
                    inizio += " " + CurrentProd.orario;
                if (string.IsNullOrWhiteSpace(CurrentProd.data_servizio_fine) || CurrentProd.data_servizio_fine == "0000-00-00")
                    return $"{Strings.Get("data_servizio")} {inizio}";
                var fine = DateTime.Parse(CurrentProd.data_servizio_fine).ToString("dd/MM/yyyy");
                if (!string.IsNullOrWhiteSpace(CurrentProd.orario_fine))
                    fine += " " + CurrentProd.orario_fine;
                return $"{Strings.Get("From")} {inizio}\n{Strings.Get("To")} {fine}";
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Options first, then the product's own fields, then the order fields passed in; only
        /// those with a value are listed.
        /// </summary>
        void LoadFields(List<MissingField> campi)
        {
            // An option with a positive price shows that price, formatted by NumberFormat, after
            // its value.
            if (CurrentProd.opzioni != null)
                foreach (var o in CurrentProd.opzioni)
                    if (!string.IsNullOrWhiteSpace(o.valore))
                        AddField(o.opzione, o.prezzo_siva > 0 ? $"{o.valore} - {(global::Prometheus.Prometheus.NumberFormat(o.prezzo_siva))}" : o.valore);

            if (CurrentProd.campi_personalizzati != null)
                foreach (var c in CurrentProd.campi_personalizzati)
                    if (!string.IsNullOrWhiteSpace(c.valore))
                        AddField(c.campo, c.valore);

            // The product's display fields come before the ones passed in; each contributes only
            // its first value, and only when that value is non-blank.
            var fields = new List<MissingField>();
            if (CurrentProd.campi_visualizza != null)
                fields.AddRange(CurrentProd.campi_visualizza);
            if (campi != null)
                fields.AddRange(campi);
            foreach (var f in fields)
                if (f.Valori != null && f.Valori.Count > 0 && !string.IsNullOrWhiteSpace(f.Valori[0].valore))
                    AddField(f.Name, f.Valori[0].valore);

            // The field area is hidden when nothing was added.
            FieldStack.IsVisible = FieldStack.Children.Count > 0;
        }

        void AddField(string name, string value)
        {
            // A bold upper-case name followed by the value; a null name leaves just the colon.
            FieldStack.Children.Add(new Label
            {
                FontSize = 11,
                FormattedText = new FormattedString
                {
                    Spans = { new Span { Text = $"{name?.ToUpper()}: ", FontAttributes = FontAttributes.Bold }, new Span { Text = value } }
                }
            });
        }

        async void EditClicked(object sender, EventArgs e)
        {
            var editBookPage = new EditBookPage(CurrentProd.id);
            editBookPage.isModal = true;
            // Closing the modal raises QtyChanged so the host can refresh whatever was edited.
            editBookPage.OnModalClosed += (s, a) => QtyChanged?.Invoke(this, EventArgs.Empty);

            var navPage = new Valsaria.UI.Pages.NavigationPage(editBookPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            // The close button resets the custom controller page before closing the modal, undoing
            // the set made after opening.
            navPage.ToolbarItems.Add(new ToolbarItem(Valsaria.Resources.Strings.Get("Close"), "Close.png", () =>
            {
                ControllerPage.ResetCustomControllerPage();
                ControllerPage.CloseModalPage();
            }, ToolbarItemOrder.Default, 0));

            await ControllerPage.OpenModalPageAsync(navPage);
            // Set only after opening the modal has completed.
            ControllerPage.SetCustomControllerPage(navPage);
        }

        void MoveClicked(object sender, EventArgs e)
        {
            MoveProd?.Invoke(this, EventArgs.Empty);
        }

        async void DeleteClicked(object sender, EventArgs e)
        {
            var confirm = await global::Prometheus.Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), $"{Valsaria.Resources.Strings.Get("Delete")} {CurrentProd.nome}?", Valsaria.Resources.Strings.Get("Delete"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Generic);
            if (!confirm)
                return;

            // The loading state stays on after a successful delete; only the failure paths clear
            // it here.
            if (_parentPage != null)
                _parentPage.IsLoading = true;

            var getParams = new Dictionary<string, string> { ["action"] = "delete_prod" };
            var postParams = new Dictionary<string, string> { ["id_prodotto_prenotazione"] = CurrentProd.id };

            var helper = new HttpHelper();
            helper.OnResult += async (s, a) =>
            {
                var response = ((HttpHelperEventArgs<DeleteProdCartHttpResponse>)a).response;
                if (response.Success == 1)
                {
                    // On success only ItemDeleted is raised; the row does not remove itself.
                    ItemDeleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    if (_parentPage != null)
                        _parentPage.IsLoading = false;
                    await global::Prometheus.Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };
            // Network or unknown errors clear loading and show a generic error.
            helper.OnError += async (s, ex) =>
            {
                if (_parentPage != null)
                    _parentPage.IsLoading = false;
                await global::Prometheus.Prometheus.DisplayUnknownError(ex);
            };
            helper.Post<DeleteProdCartHttpResponse>("api_carrello_v3.php", getParams, postParams);
        }
    }
}
