/*
 * Builds and submits the form for a new agenda block, a span of days and time slots tied to an
 * optional activity id. On first appearance Refresh fetches the allowed weekdays and time slots,
 * and LoadView then builds the form rows from them. The date properties, ReloadCalendars and the
 * two CalendarPopup instances feed each other: setting a date updates its picker and rebuilds both
 * popups, and each popup result sets the date again. Confirm runs field checks, then SendOrder and
 * SendRequest post the values. A successful post closes the modal page.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Lorvara;
using Xamarin.Forms;
using Valsaria.UI;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using static Prometheus.Core.Utils.HttpHelper;
using Forms = Valsaria.UI.Forms;
using Strings = Prometheus.Resources.Strings;
using ValsariaStrings = Valsaria.Resources.Strings;

namespace Prometheus.FirstTheme.Product
{
	public partial class NewBloccoPage : LoadingPage, IRefreshablePage
	{
        public NewBloccoPage(string activityId, DateTime data)
        {
	       InitializeComponent();

            Title = "Nuovo Blocco Agenda";

            FormListView.DefaultNecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired");

            SelectedActivityId = activityId;
            FromCalendarDate = data;

            // The first appearance loads the data from the server. Later appearances only redraw
            // the existing form, so edits made before leaving the page are kept.
            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
					{
						FormListView.ReloadListView(true);
					});
                }
            };
        }

        bool _loaded = false;
		bool _fieldsHaveBeenCheked = false;

        public bool isModal { get; set; } = false;
		public string SelectedActivityId { get; set; }
		public EventHandler OnModalClosed { get; set; }

        public List<global::Prometheus.Core.Entities.FasciaOraria> fasce_orarie { get; set; }
        public string gg_settimana { get; set; }
        public DateTime? FromCalendarDate { get; set; }
        private DateTime? _selectedStartingDate { get; set; }
        public DateTime? _selectedEndingDate { get; set; }
        /// <summary>
        /// The setter does nothing to the pickers until LoadView has created StartingDate. If the
        /// end picker has no date yet, the start date is copied to it: picking a start day with no
        /// end day fills both. A null value clears the picker and leaves the popups as they were.
        /// </summary>
        public DateTime? SelectedStartingDate
		{
			get { return _selectedStartingDate; }
			set
			{
				_selectedStartingDate = value;

				if (StartingDate != null)
				{
					if (_selectedStartingDate.HasValue)
					{
						StartingDate.SelectedDate = _selectedStartingDate;
						StartingDate.Value = _selectedStartingDate.Value.ToString("dd MMMM yyyy");

						if (EndingDate != null)
						{
							if (!EndingDate.SelectedDate.HasValue)
							{
								_selectedEndingDate = value;

								EndingDate.SelectedDate = _selectedStartingDate;
								EndingDate.Value = _selectedStartingDate.Value.ToString("dd MMMM yyyy");
							}
						}
						ReloadCalendars();
					}
					else
					{
						StartingDate.SelectedDate = null;
						StartingDate.Value = null;
					}
				}
			}
		}
		/// <summary>
		/// Works like SelectedStartingDate: pushes the value into the end picker and rebuilds the
		/// popups only when a date is set.
		/// </summary>
		public DateTime? SelectedEndingDate
		{
			get { return _selectedEndingDate; }
			set
			{
				_selectedEndingDate = value;

				if (EndingDate != null)
				{
					if (_selectedEndingDate.HasValue)
					{
						EndingDate.SelectedDate = _selectedEndingDate;
						EndingDate.Value = _selectedEndingDate.Value.ToString("dd MMMM yyyy");

						ReloadCalendars();
					}
					else
					{
						EndingDate.SelectedDate = null;
						EndingDate.Value = null;
					}
				}
			}
		}
		public CalendarPopup CalendarStart { get; set; }
		public CalendarPopup CalendarEnd { get; set; }

		/// <summary>
		/// Splits gg_settimana on ';' and drops blank parts. For example "1;3;;5" gives
		/// ["1","3","5"]. An empty, whitespace or all-blank string such as ";" gives null rather
		/// than an empty list.
		/// </summary>
		public List<string> ParsedGiorniSettimena
		{
			get
			{
				List<string> resp_settimane = new List<string>();
				if(!string.IsNullOrWhiteSpace(gg_settimana))
				{
					String[] getFormattedDays = gg_settimana.Split(';');
					foreach (var Getday in getFormattedDays)
					{
						if (!String.IsNullOrWhiteSpace(Getday))
						{
							resp_settimane.Add(Getday);
						}
					}
				}
				return resp_settimane.Count > 0 ? resp_settimane : null;
			}
		}
		/// <summary>
		/// Creates new popups on every call, so each one reflects the current selection and weekday
		/// list. The old handlers go with the old popups.
		/// </summary>
		void ReloadCalendars()
		{
			var selectedInizioDate = SelectedStartingDate;
			var selectedEndingDate = SelectedEndingDate;

			var minDate = (DateTime?)DateTime.Today;
			CalendarStart = new CalendarPopup(null, null, ParsedGiorniSettimena, null, minDate, selectedInizioDate);

			// The end popup is passed the chosen start date in place of today when a start is set.
			// This is the only difference between the two branches.
			var edDate = minDate;
			if(selectedInizioDate.HasValue)
			{
                edDate = selectedInizioDate.Value;

                CalendarEnd = new CalendarPopup(null, null, ParsedGiorniSettimena, null, edDate, selectedEndingDate);
			}
			else
            {
				CalendarEnd = new CalendarPopup(null, null, ParsedGiorniSettimena, null, edDate, selectedEndingDate);
			}

			CalendarStart.OnResult += (s, a) =>
			{
				var result = a.Result;
				SelectedStartingDate = result;
			};

			CalendarEnd.OnResult += (s, a) =>
			{
				var result = a.Result;
				SelectedEndingDate = result;
			};

			// Clears any current selection that the rebuilt popup rejects, such as an end day that
			// no longer fits after the start moves. A null set does not call ReloadCalendars
			// again, so this ends the recursion.
			if(SelectedStartingDate.HasValue)
			{
				if(!CalendarStart.IsDayAvailabe(SelectedStartingDate.Value))
				{
					SelectedStartingDate = null;
				}
			}

			if (SelectedEndingDate.HasValue)
			{
				if (!CalendarEnd.IsDayAvailabe(SelectedEndingDate.Value))
				{
					SelectedEndingDate = null;
				}
			}
		}

        #region Refreshable Page

        /// <summary>
        /// Loading stays on after a successful response until LoadView turns it off. A transport
        /// error shows the error and also leaves the page.
        /// </summary>
        public void Refresh()
		{
			IsLoading = true;
			var get_params = new Dictionary<string, string>();
			get_params.Add("action", "get_data_blocco");

			// The activity id is sent only when it is non-blank. SendRequest uses the same rule.
			if (!string.IsNullOrWhiteSpace(SelectedActivityId))
				get_params.Add("selected_activity_id", SelectedActivityId);

			var req = new HttpHelper();
			req.Get<BloccoAgendaHttpResponse>("api_add_item.php", get_params);
			req.OnResult += async (sender, e) =>
			{
				var args = e as HttpHelperEventArgs<BloccoAgendaHttpResponse>;
				var response = args.response;
				if (response.Success == 1)
				{
					gg_settimana = response.gg_settimana;
					fasce_orarie = response.fasce_orarie;

					LoadView();
				}
				else
				{
					IsLoading = false;
					Prometheus.DisplayAlert(ValsariaStrings.Get("Error"), response.Error, ValsariaStrings.Get("Close"), AlertKind.Error);
				}
			};
			req.OnError += async (sender, e) =>
			{
				IsLoading = false;
				await Prometheus.DisplayUnknownError(e);
				global::Prometheus.Navigation.ControllerPage.PopBack();
			};
		}

        #endregion

        #region Form

		Forms.TaggedCalendarPicker StartingDate { get; set; }
		Forms.TaggedCalendarPicker EndingDate { get; set; }

		/// <summary>
		/// Clears and rebuilds the whole form, so it can run again after each Refresh. The rows go
		/// in this order: the reason text row, the start date, the start slot, the end date, the
		/// end slot, then the confirm and cancel buttons.
		/// </summary>
		public void LoadView(string mode_load = null)
		{
			FormListView.ClearAll();
			_fieldsHaveBeenCheked = false;

			FormListView.AddSection();
			FormListView.AddTextRow("motivazione", "Motivazione", "");
           



			FormListView.AddSection();

			StartingDate = new Forms.TaggedCalendarPicker();
			StartingDate.ShowCalendar += (sender, args) =>
			{
                ShowCalendarStart();
			};

			// StartingDate exists at this point but EndingDate may not, so the end picker may not
			// be filled yet. This is why SelectedEndingDate is set again below, once EndingDate is
			// created.
			if (FromCalendarDate.HasValue)
			{
				SelectedStartingDate = FromCalendarDate;
                SelectedEndingDate = FromCalendarDate;
            }

                StartingDate.IsEnabled = true;

			var title = global::Prometheus.Resources.Strings.Get("StartingDate");
			var vwrap = GetCalendarRow(StartingDate, title);


			FormListView.AddCustomView(null, vwrap, true);

			// Must run before either select field is added, since both are filled from the same
			// HourList.
			GenerateHourList();

			FormListView.AddSelectField("ora_inizio", "Dalle", HourList, true, HourChanged, false);


			EndingDate = new Forms.TaggedCalendarPicker();
			EndingDate.ShowCalendar += (sender, args) =>
			{
				ShowCalendarEnd();
			};
			EndingDate.IsEnabled = true;

			if (FromCalendarDate.HasValue)
			{
				SelectedEndingDate = FromCalendarDate;
			}

			title = "";
			title = global::Prometheus.Resources.Strings.Get("EndingDate");

			vwrap = GetCalendarRow(EndingDate,title);

			FormListView.AddCustomView(null, vwrap, true);

            FormListView.AddSelectField("ora_fine", "Alle", HourList, true, HourChanged, false);

			var viewCBD = new global::Prometheus.FirstTheme.Product.Core.ConfirmDeleteButtonsView("Annulla");
			viewCBD.Confirm += (sender, e) =>
			{
				//validate and send
				SendFiles();
			};
			// Cancel either pops the page or, when shown modally, resets the custom controller
			// page and closes the modal.
			viewCBD.Delete += (sender, e) =>
			{
				if (!isModal)
				{
					global::Prometheus.Navigation.ControllerPage.PopBack();
				}
				else
				{
					global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
					global::Prometheus.Navigation.ControllerPage.CloseModalPage();
				}
			};

			FormListView.AddCustomView(null, viewCBD);

			Device.BeginInvokeOnMainThread(() =>
			{
				FormListView.ReloadListView(false);
			});

			IsLoading = false;
		}

		/// <summary>
		/// Nothing is sent unless every field marked required passes CheckFields. Otherwise only a
		/// warning alert is shown.
		/// </summary>
		private void SendFiles()
		{
			if (FormListView.CheckFields())
			{
				IsLoading = true;

				SendOrder();
			}
			else
			{
				Prometheus.DisplayAlert(ValsariaStrings.Get("Warning"), $"{ValsariaStrings.Get("RequiredFieldsError")}.", ValsariaStrings.Get("Close"), AlertKind.Generic);
			}
		}

		/// <summary>
		/// The date values are written over any keys of the same name that GetAllValues returned.
		/// They use the yyyy-MM-dd form, a four-digit year then two-digit month and day. A date
		/// left null is simply not sent.
		/// </summary>
		private void SendOrder()
		{
			try
			{
				var postParams = FormListView.GetAllValues();

                if (SelectedStartingDate.HasValue)
                    postParams["data_inizio"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");
                if (SelectedEndingDate.HasValue)
                    postParams["data_fine"] = SelectedEndingDate.Value.ToString("yyyy-MM-dd");

                SendRequest(postParams);
			}
			catch(Exception ex)
			{
				Prometheus.DisplayUnknownError(ex);
			}

			_fieldsHaveBeenCheked = true;
		}
        /// <summary>
        /// Posts to the same endpoint as Refresh with action save_blocco. On success OnModalClosed
        /// fires before the modal is closed, so the caller can react while the page still exists.
        /// </summary>
        private void SendRequest(Dictionary<string, string> postParams)
		{
			if (postParams == null)
				postParams = new Dictionary<string, string>();

			IsLoading = true;

			var get_params = new Dictionary<string, string>();
			get_params.Add("action", "save_blocco");

			if (!string.IsNullOrWhiteSpace(SelectedActivityId))
				get_params.Add("selected_activity_id", SelectedActivityId);

			var req = new HttpHelper();
			req.Post<SendOrderHttpResponse>("api_add_item.php", get_params, postParams);
			req.OnResult += async (sender, e) =>
			{
				var args = e as HttpHelperEventArgs<SendOrderHttpResponse>;
				var response = args.response;
                IsLoading = false;
                if (response.Success == 1)
				{
					OnModalClosed?.Invoke(sender, e);
					global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
					global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                }
                else
				{
					await Prometheus.DisplayAlert(ValsariaStrings.Get("Error"), response.Error, ValsariaStrings.Get("Close"), AlertKind.Error);
				}
			};
			req.OnError += async (sender, e) =>
			{
				IsLoading = false;
				await Prometheus.DisplayUnknownError(e);
			};
		}
		private void ShowCalendarStart()
		{
			if (CalendarStart != null)
			{
				global::Prometheus.Navigation.ControllerPage.ShowPopup(CalendarStart);
			}
		}
		private void ShowCalendarEnd()
		{
			if (CalendarEnd != null)
			{
				global::Prometheus.Navigation.ControllerPage.ShowPopup(CalendarEnd);
			}
		}
		private List<KeyValuePair<string, bool>> HourList { get; set; }
		private string SelectedHour { get; set; }
		private Dictionary<string, string> HourIdAssociation { get; set; }
		/// <summary>
		/// Each label is "dalle - alle", or just "dalle" when alle is blank; for example "09:00"
		/// and "10:00" give "09:00 - 10:00". Only the first slot starts out selected. When two
		/// slots share a label, the id of the first one is kept. A null slot list leaves both
		/// collections empty.
		/// </summary>
		private void GenerateHourList()
		{
			HourList = new List<KeyValuePair<string, bool>>();
			HourIdAssociation = new Dictionary<string, string>();
			if (fasce_orarie == null)
			{
				return;
			}

			for (int i = 0; i < fasce_orarie.Count; i++)
			{
				var nome_fascia = fasce_orarie[i].dalle;
				if(!string.IsNullOrWhiteSpace(fasce_orarie[i].alle))
				{
					nome_fascia += " - " + fasce_orarie[i].alle;
				}

				var isSel = i == 0;
                var pair = new KeyValuePair<string, bool>
               (nome_fascia, isSel);
				
				if (isSel)
				{
					SelectedHour = nome_fascia;
				}

				HourList.Add(pair);

				if (!HourIdAssociation.ContainsKey(nome_fascia))
				{
					HourIdAssociation.Add(nome_fascia, fasce_orarie[i].id);
				}
			}
		}

		/// <summary>
		/// Finds the slot id for the chosen label. Labels not in the map are ignored.
		/// </summary>
		private void HourChanged(string newValue)
		{
			if (HourIdAssociation.ContainsKey(newValue))
			{
                string f_id = HourIdAssociation[newValue];
            }		
		}


		/// <summary>
		/// Wraps the picker in a titled LorvaraWrapperView so the form can add it as a custom row.
		/// </summary>
		private View GetCalendarRow(Forms.TaggedCalendarPicker picker, string title)
		{
			return GetLorvaraView(picker, title);
		}
		private View GetLorvaraView(View view, string title)
		{
			var vwrap = new LorvaraWrapperView(title, view);

			return vwrap;
		}

		#endregion
	}
}
