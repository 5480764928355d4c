/*
 * Shows the admin's orders in one of three modes. It can show the orders of one calendar day,
 * reloaded with get_reservation_list_for_day. It can show a fixed list handed in by the caller,
 * which is never fetched. Otherwise it pages through get_reservation_list one segment at a time as
 * the last row scrolls into view. All modes fill the shared Reservations collection, which is the
 * ListView's source. A temporary loader row stands at its end while a page request runs. In
 * calendar mode, toolbar buttons pick an activity and then open the new-order or block modal for
 * the chosen day.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation
{
    using Activity = global::Prometheus.Core.Entities.Activity;

    /// <summary>
    /// Orders list of the admin. With a given list (a calendar day or a table) it shows that list;
    /// otherwise it pages through get_reservation_list, filtered by customer when one is set.
    /// </summary>
    public class ReservationListPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// The ListView's source; paging appends to it, and while a segment loads it also holds the
        /// loader placeholder.
        /// </summary>
        public ObservableCollection<Reservation> Reservations { get; set; }
        /// <summary>
        /// The toolbar buttons are added only when this is passed to the constructor; setting it
        /// later still switches Aggiorna to the day request but adds no buttons.
        /// </summary>
        public bool FromCalendar { get; set; }
        public DateTime FromCalendarDate { get; set; }
        /// <summary>
        /// Only told to reload: Aggiorna sets its reloadFlag each time it runs.
        /// </summary>
        public CalendarPage FromCalendarPage { get; set; }
        public string SelectedCustomerId { get; set; }
        public string SelectedFiglioId { get; set; }

        private readonly ListView listView;
        private readonly Activity _selectedActivity;
        /// <summary>
        /// True when the caller supplied a list, even an empty one; it turns off both paging and
        /// server reloads.
        /// </summary>
        private readonly bool _fixedList;
        /// <summary>
        /// The next segment index to request; it advances when a request is sent, not when it
        /// answers.
        /// </summary>
        private int _section;
        /// <summary>
        /// Cleared by an empty segment or any failure, and set again only by Aggiorna.
        /// </summary>
        private bool _canLoadMore = true;
        /// <summary>
        /// Stops ItemAppearing from starting a second request while the loader row is the last
        /// item.
        /// </summary>
        private bool _isLoadingMore;
        private bool _loaded;

        /// <summary>
        /// No activity and no list: paging mode over every activity.
        /// </summary>
        public ReservationListPage() : this(null, null)
        {
        }

        public ReservationListPage(Activity selectedActivity, List<Reservation> reservations, bool fromCalendar = false, string title = "")
        {
            _selectedActivity = selectedActivity;
            _fixedList = reservations != null;
            FromCalendar = fromCalendar;
            Title = string.IsNullOrWhiteSpace(title) ? Strings.Get("ordini_prenotazioni") : title;
            BackgroundColor = Color.FromHex("#F2F2F2");
            // Copies the given list into a new collection; null gives an empty one.
            Reservations = new ObservableCollection<Reservation>(reservations ?? new List<Reservation>());

            listView = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new ReservationDataTemplateSelector(),
                ItemsSource = Reservations
            };
            listView.Refreshing += (sender, e) => Aggiorna();
            listView.ItemAppearing += (sender, e) =>
            {
                // Loads the next segment when the last row comes into view and nothing is loading
                // yet; an empty list never triggers this, so the first segment comes from
                // Aggiorna.
                if (!_fixedList && _canLoadMore && !_isLoadingMore && Reservations.Count > 0 && e.Item == Reservations[Reservations.Count - 1])
                    LoadItems();
            };
            listView.ItemSelected += (sender, e) =>
            {
                // The loader placeholder and rows of type blocco open nothing.
                if (e.SelectedItem is Reservation res && !res.IsLoader && res.tipo != "blocco")
                {
                    ControllerPage.PushNewPage(new ReservationDetailPage(res, this));
                }
                listView.SelectedItem = null;
            };
            InnerContent = listView;

            if (FromCalendar)
            {
                ToolbarItems.Add(new ToolbarItem("Nuovo ordine", "add.png", async () =>
                {
                    // A null result means there were no activities or the sheet was dismissed, so
                    // nothing opens.
                    var act = await ChooseActivity();
                    if (act != null)
                        OpenChooseProductModal(act);
                }, ToolbarItemOrder.Default, 0));
                ToolbarItems.Add(new ToolbarItem("Blocca", "lock.png", async () =>
                {
                    var act = await ChooseActivity();
                    if (act != null)
                        ControllerPage.OpenBloccoModal(act.Id, FromCalendarDate, this);
                }, ToolbarItemOrder.Default, 0));
            }

            // The first appearance loads the list; later ones only redraw the rows, so a row
            // marked read by the detail page shows as read.
            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    // A fixed list is shown as given and never fetched.
                    if (!_fixedList)
                        Aggiorna();
                }
                else
                {
                    listView.ItemsSource = null;
                    listView.ItemsSource = Reservations;
                }
            };
        }

        public void Refresh()
        {
            Aggiorna();
        }

        /// <summary>
        /// Reloads from the server: the day again when opened from the calendar (whose marks are
        /// then reloaded too), the first segment otherwise. A list handed in by a table stays as is.
        /// </summary>
        public void Aggiorna()
        {
            // Marks the calendar page for reloading, so its marks can follow the change.
            if (FromCalendarPage != null)
                FromCalendarPage.reloadFlag = true;

            if (FromCalendar)
            {
                LoadDay();
            }
            else if (_fixedList)
            {
                // Only stops the pull-to-refresh spinner.
                listView.IsRefreshing = false;
            }
            else
            {
                // Restarts paging from segment 0 with an empty list; a segment request still
                // running will still add its rows when it answers.
                _section = 0;
                _canLoadMore = true;
                Reservations.Clear();
                LoadItems();
            }
        }

        private void LoadDay()
        {
            // The day is sent as a zero-padded year-month-day string.
            IsLoading = true;
            var http = new HttpHelper();
            http.Get<ReservationHttpResponce>("api_azienda_prenotazioni_v3.php", new Dictionary<string, string>
            {
                { "action", "get_reservation_list_for_day" },
                { "day_selected", FromCalendarDate.ToString("yyyy-MM-dd") }
            });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<ReservationHttpResponce>)e).response;
                IsLoading = false;
                listView.IsRefreshing = false;
                if (response.Success == 1)
                {
                    // The old rows are cleared only once the new ones arrive, so a failed reload
                    // keeps them.
                    Reservations.Clear();
                    AddReservations(response);
                    return;
                }
                Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                IsLoading = false;
                listView.IsRefreshing = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        private void LoadItems()
        {
            _isLoadingMore = true;
            // The placeholder goes at the end and is removed in both handlers before any rows are
            // added.
            var loader = new Reservation { IsLoader = true };
            Reservations.Add(loader);

            var args = new Dictionary<string, string>
            {
                { "action", "get_reservation_list" },
                { "segmento", _section.ToString() }
            };
            if (_selectedActivity != null)
                args["selected_activity_id"] = _selectedActivity.Id;
            if (!string.IsNullOrWhiteSpace(SelectedCustomerId))
                args["id_cliente"] = SelectedCustomerId;
            if (!string.IsNullOrWhiteSpace(SelectedFiglioId))
                args["id_figlio"] = SelectedFiglioId;
            // Incremented straight away: the first call sends 0, the next 1, and so on.
            _section++;

            var http = new HttpHelper();
            http.Get<ReservationHttpResponce>("api_azienda_prenotazioni_v3.php", args);
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<ReservationHttpResponce>)e).response;
                Reservations.Remove(loader);
                _isLoadingMore = false;
                listView.IsRefreshing = false;
                if (response.Success == 1)
                {
                    // An empty or missing segment ends paging; its rows, if any, are still added.
                    if (response.prenotazioni == null || response.prenotazioni.Count == 0)
                        _canLoadMore = false;
                    AddReservations(response);
                    return;
                }
                // Any server error also stops paging until the next Aggiorna.
                _canLoadMore = false;
                Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                Reservations.Remove(loader);
                _isLoadingMore = false;
                _canLoadMore = false;
                listView.IsRefreshing = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Appends the response's rows, giving each row without its own state list the state list
        /// shared by the response; a null list adds nothing.
        /// </summary>
        private void AddReservations(ReservationHttpResponce response)
        {
            if (response.prenotazioni == null)
                return;
            foreach (var r in response.prenotazioni)
            {
                // The detail page builds its state picker from the reservation's own list.
                if (r.stati_prenotazione == null)
                    r.stati_prenotazione = response.stati_prenotazione;
                Reservations.Add(r);
            }
        }

        /// <summary>
        /// Returns the activity the page was built with if there is one. With no admin activities
        /// it shows an error and returns null. With exactly one it returns that one. Otherwise it
        /// asks the user to choose from an action sheet.
        /// </summary>
        private async Task<Activity> ChooseActivity()
        {
            if (_selectedActivity != null)
                return _selectedActivity;
            if (Configs.AdminActivities == null || Configs.AdminActivities.Count == 0)
            {
                await Prometheus.DisplayUnknownError();
                return null;
            }
            if (Configs.AdminActivities.Count == 1)
                return Configs.AdminActivities[0];

            var acts = new Dictionary<string, Activity>();
            for (int i = 0; i < Configs.AdminActivities.Count; i++)
            {
                if (Configs.AdminActivities[i] != null)
                    acts[(i + 1) + " - " + Configs.AdminActivities[i].Name] = Configs.AdminActivities[i];
            }
            var choice = await DisplayActionSheet("Scegli l'attività", "Chiudi", null, acts.Keys.ToArray());
            // Cancelling, or any answer that is not one of the keys, gives null.
            return choice != null && acts.ContainsKey(choice) ? acts[choice] : null;
        }

        /// <summary>
        /// Opens product selection for the chosen activity and day as a modal inside its own
        /// navigation bar. OnModalClosed reloads this list once the modal closes.
        /// </summary>
        private void OpenChooseProductModal(Activity act)
        {
            var chooseProductPage = new ChooseProductPage(act, "categoria", "")
            {
                FromCalendarDate = FromCalendarDate,
                isModal = true,
                OnModalClosed = (sender, e) => Aggiorna()
            };
            var nav = new Valsaria.UI.Pages.NavigationPage(chooseProductPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            nav.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                // The close button resets the custom controller page before closing the modal, the
                // reverse of the opening order below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });
            }));
            ControllerPage.OpenModalPageAsync(nav);
            ControllerPage.SetCustomControllerPage(nav);
        }
    }
}
