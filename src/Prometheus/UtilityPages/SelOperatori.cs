using System;
using System.Collections.Generic;
using Prometheus.Admin.Reservation;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.UI.Widgets;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.UtilityPages
{
    /// <summary>
    /// Operator choice: a tap toggles an operator (selected when its id_operatore equals its id).
    /// Confirm hands the list back to the picker, or saves it on the booked product and refreshes
    /// the parent page.
    /// </summary>
    public class SelOperatori : LoadingPage
    {
        Page _parentPage;
        List<ReservationUser> _operatori;
        string _idPrenotazioneProdotto;
        TaggedOperatorePicker _picker;
        ListView listView;

        public SelOperatori(Page parentPage, List<ReservationUser> operatori, string idPrenotazioneProdotto, TaggedOperatorePicker picker)
        {
            _parentPage = parentPage;
            // A null list becomes an empty one, so the ListView and the loop in Conferma never see
            // null.
            _operatori = operatori ?? new List<ReservationUser>();
            _idPrenotazioneProdotto = idPrenotazioneProdotto;
            _picker = picker;
            Title = "Operatori";

            listView = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var title = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                    title.SetBinding(Label.TextProperty, "CellTitle");
                    var check = new PFontAwesomeLabel { VerticalOptions = LayoutOptions.Center };
                    check.SetBinding(Label.TextProperty, "FaImage");
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 0), Children = { title, check } } };
                }),
                ItemsSource = _operatori
            };
            // The selection state lives on each ReservationUser, so the list itself never changes,
            // only its items.
            listView.ItemSelected += (sender, e) =>
            {
                var operatore = e.SelectedItem as ReservationUser;
                if (operatore == null) return;
                // Each tap toggles the operator: a selected one gets id_operatore cleared, and an
                // unselected one gets its own id.
                operatore.id_operatore = operatore.is_selected ? null : operatore.id;
                // Clearing the selection lets the same row be tapped again. It also raises
                // ItemSelected with null, which the null check above ignores.
                listView.SelectedItem = null;
                // Setting ItemsSource to null and back forces every cell to rebind, so the check
                // icon shows the new state.
                listView.ItemsSource = null;
                listView.ItemsSource = _operatori;
            };
            Content = listView;

            ToolbarItems.Add(new ToolbarItem("Conferma", null, Conferma));
        }

        void Conferma()
        {
            if (_picker != null)
            {
                // The picker receives this same list instance, with the selection already stored
                // on its items.
                _picker.selectedOperatori = _operatori;
                _picker.OperatoreChanged?.Invoke(_picker, EventArgs.Empty);
            }
            // Without a booked-product id, nothing is saved on the server and the page just closes
            // after the picker has been updated.
            if (string.IsNullOrWhiteSpace(_idPrenotazioneProdotto))
            {
                ControllerPage.PopBack();
                return;
            }

            // Builds a comma-terminated id list. For example, selected ids 4 and 9 give "4,9,";
            // with none selected, an empty string is posted.
            string operatori = "";
            foreach (ReservationUser op in _operatori)
            {
                if (op.is_selected)
                {
                    operatori = operatori + op.id + ",";
                }
            }
            IsLoading = true;
            var helper = new HttpHelper();
            helper.Post<ChangeProductStateHttpResponse>("api_azienda_aggiorna_prenotazione.php", null, new Dictionary<string, string>
            {
                ["campo"] = "operatori",
                ["valore"] = operatori,
                ["id_prenotazione_prodotto"] = _idPrenotazioneProdotto
            });
            helper.OnResult += async (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<ChangeProductStateHttpResponse>)e).response;
                // Only on success does the parent refresh, when it implements IRefreshablePage,
                // and the page close; otherwise the page stays open showing the error.
                if (response.Success == 1)
                {
                    if (_parentPage is IRefreshablePage)
                    {
                        ((IRefreshablePage)_parentPage).Refresh();
                    }
                    ControllerPage.PopBack();
                }
                else
                {
                    await Prometheus.DisplayError(response.Error, null);
                }
            };
            helper.OnError += async (sender, e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
