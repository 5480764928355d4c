/*
 * Builds a read-only list of a reservation product's closing fields, showing each as a grey
 * uppercase title over its answer text, with optional bold headings between them. The constructor
 * does all the work in one pass over the field list, turning each answer into display text
 * according to the field's type and appending views to DetailStack in list order. When editing is
 * allowed, a button requests the editable closing fields from the server and, on success, opens a
 * themed MissingFieldsPage. Finishing that page resets the controller page and refreshes the
 * parent if it can be refreshed. GetFieldView builds the row view that every field uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Prometheus.Admin.Core;
using Prometheus.Admin.Reservation;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Navigation;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.User;


namespace Prometheus.Admin.Reservation
{
	public partial class ClosingFieldsPage : LoadingPage
	{
        /// <summary>
        /// Only the constructor reads this, to decide whether the edit button is added, so changing
        /// it after construction does not change the page.
        /// </summary>
        public bool CanEdit { get; set; }
        public string IdPrenotazioneProdotto { get; set; }
        /// <summary>
        /// Page refreshed after an edit completes, but only when it implements IRefreshablePage; it
        /// may be null.
        /// </summary>
        private Page _parentPage { get; set; }

        public ClosingFieldsPage(List<MissingField> fields, Page parent_page, string id_prenotazione_prodotto, bool can_edit_campi_final = false)
		{
			InitializeComponent();
            CanEdit = can_edit_campi_final;
            IdPrenotazioneProdotto = id_prenotazione_prodotto;
            _parentPage = parent_page;

            TitleView.BackgroundColor = Color.FromHex("#0f0f0f");
            TitleLabel.TextColor      = Color.White;

            // A null or empty list shows a single courtesy message instead of rows, and the edit
            // button can still follow it.
            if (fields != null && fields.Count > 0)
            {
                foreach (var field in fields)
                {
                    #region Aggiungo titoli

                    // The heading gets its own centred container placed before the field's row, so
                    // it sits above the fields that follow it in the list.
                    if (!String.IsNullOrWhiteSpace(field.IntestazioneBig))
                    {
                        var field_container = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            Padding     = 10,
                            Spacing = 15,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        };
                        var field_header_big = new Label
                        {
                            FontFamily      = (Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : (Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)),
                            FontSize        = 18,
                            TextColor       = Color.FromHex("#303030"),
                            Text            = field.IntestazioneBig
                        };
                        field_container.Children.Add(field_header_big);
                        DetailStack.Children.Add(field_container);
                    }

                    #endregion

                    // Placeholder kept when the answer for the field's type is missing or blank;
                    // for example, a "file" field whose Filename is empty shows " - ".
                    string value = " - ";

                    // Type strings are matched exactly, and any unrecognised type falls back to
                    // the single Answer. Multiselect answers are joined with one newline, so
                    // ["A","B"] shows as two lines; multifile names are joined with a blank line
                    // between them.
                    switch (field.Type)
                    {
                        case "multiselect":
                            if (field.Answers != null && field.Answers.Count > 0)
                                value = String.Join("\n", field.Answers);
                            break;

                        case "file":
                            if (!String.IsNullOrWhiteSpace(field.Filename))
                                value = field.Filename;
                            break;

                        case "multifile":
                            if (field.Filenames != null && field.Filenames.Count > 0)
                                value = String.Join("\n\n", field.Filenames);
                            break;

                        default:
                            if (!String.IsNullOrWhiteSpace(field.Answer))
                                value = field.Answer;
                            break;
                    }

                    // Name must be non-null because it is upper-cased here; no tap action is
                    // passed, so rows are not tappable.
                    DetailStack.Children.Add(GetFieldView(field.Name.ToUpper(), value));
                }
            }
            else
            {
                DetailStack.Children.Add(Prometheus.GetCourtesyView("Nessun campo presente"));
            }

            #region Modifica

            if (CanEdit)
            {
                var changeStateButton = new Xamarin.Forms.Button()
                {
                    Text            = "Modifica",
                    BackgroundColor = Color.FromHex("#e30000"),
                    TextColor       = Color.FromHex("#ffffff"),
                };

                // The loading flag is set before the request, and both the result handler and the
                // error handler clear it.
                changeStateButton.Clicked += (sender1, e1) =>
                {
                    Prometheus.AppIsLoading = true;

                    HttpHelper helper = new HttpHelper();

                    Dictionary<string, string> dic = new Dictionary<string, string>()
                    {
                        ["id_prenotazione_prodotto"] = IdPrenotazioneProdotto,
                        ["action"] = "get_closing_fields_edit"
                    };

                    // Asks for the editable closing fields of this product reservation using the
                    // action key "get_closing_fields_edit".
                    helper.Post<ChangeProductStateHttpResponse>("api_azienda_prenotazioni_v3.php", dic);

                    helper.OnResult += (sender, e) =>
                    {
                        var _e   = (HttpHelperEventArgs<ChangeProductStateHttpResponse>)e;
                        var resp = _e.response;

                        Prometheus.AppIsLoading = false;
                        // The editor opens only when Success is 1 and at least one closing field
                        // comes back; otherwise nothing is shown, and the loading flag has already
                        // been cleared.
                        if (resp.Success == 1 && resp.ClosingFields.Count > 0)
                        {
                            MissingFieldsPage _mPage = new MissingFieldsPage(true, resp.intestazione);

                            _mPage.id_prenotazione = resp.id_prenotazione;
                            _mPage.indice          = resp.indice;

                            // The reservation id and index are stored both as properties and as
                            // query parameters of the editor page.
                            _mPage.queryParams["id_prenotazione"] = resp.id_prenotazione;
                            _mPage.queryParams["indice"]          = resp.indice;


                            // Adds the original request's keys as well, so queryParams also carry
                            // id_prenotazione_prodotto and action, overwriting any entries with
                            // the same names.
                            foreach (var key in dic.Keys) _mPage.queryParams[key] = dic[key];

                            // The editor works against a different endpoint from the one used to
                            // fetch the fields.
                            _mPage.api   = "api_azienda_prenotazione_fields.php";
                            _mPage.Title = "Campi richiesti chiusura";

                            // The controller reset is sent to the main thread, but the parent
                            // refresh runs on whichever thread invokes the callback.
                            _mPage.CompletionCallBack = () =>
                            {
                                Device.BeginInvokeOnMainThread(ControllerPage.ResetCustomControllerPage);

                                if (_parentPage != null && _parentPage is IRefreshablePage)
                                {
                                    ((IRefreshablePage)_parentPage).Refresh();
                                }
                            };

                            // The page is built from the returned fields together with the
                            // conditional values the server sent for them.
                            var page = _mPage.GetThemedPage(resp.ClosingFields, resp.valori_condizionali_campi);

                            // "Chiudi" resets the controller page and then closes the modal on the
                            // main thread, without running the completion callback.
                            page.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", async () =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ControllerPage.ResetCustomControllerPage();
                                    ControllerPage.CloseModalPage();
                                });
                            }));

                            ControllerPage.PushNewPage(page);
                        }
                    };

                    // On failure the loading flag is cleared and the error is shown with the event
                    // arguments attached.
                    helper.OnError += (sender, e) =>
                    {
                        Prometheus.AppIsLoading = false;
                        Prometheus.DisplayError("Si è verificato un errore nel cambio di stato di questo prodotto.", e);
                    };
                };

                // Added after all field rows, so the button is always at the bottom of
                // DetailStack.
                DetailStack.Children.Add(changeStateButton);
            }

            #endregion
        }

        /// <summary>
        /// Returns a container holding a padded stack with a small grey title and a larger answer
        /// label, followed by a thin divider. When tapAction is given, tapping anywhere in the
        /// container invokes it.
        /// </summary>
        private View GetFieldView(string title, string value, Action tapAction = null)
        {
            var container = new StackLayout()
            {
                Padding = 0
            };

            var stack = new StackLayout()
            {
                Padding = new Thickness(25, 8),
                Spacing = 1
            };

            var name = new Label()
            {
                TextColor = Color.FromHex("#AFAFAF"),
                Text = title,
                FontSize = 12,
                FontFamily = (Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : (Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))
            };

            var answer = new HyperLinkLabel()
            {
                TextColor = Color.FromHex("#303030"),
                Text = value,
                FontSize = 15,
                FontFamily = (Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : (Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))
            };

            // A half-unit-high grey layout stretched across the full width acts as the row
            // divider.
            var separator_line = new StackLayout()
            {
                BackgroundColor = Color.Gray,
                HeightRequest = .5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            stack.Children.Add(name);
            stack.Children.Add(answer);

            container.Children.Add(stack);
            container.Children.Add(separator_line);

            // With no action, no gesture recognizer is attached, and the row ignores taps.
            if (tapAction != null)
            {
                var tapGR = new TapGestureRecognizer();
                tapGR.Tapped += (sender, args) =>
                {
                    tapAction.Invoke();
                };

                container.GestureRecognizers.Add(tapGR);
            }

            return container;
        }
    }
}
