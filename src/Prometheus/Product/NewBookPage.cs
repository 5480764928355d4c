/*
 * Holds the booking inputs (product, variant, optional reservation code and values) and builds the
 * first-theme booking page from them. SelectedActivityId, FromCalendarDate and isModal are copied
 * onto the themed page only inside GetThemedPage. Set them before that call, because later changes
 * do not reach a page that already exists.
 */
using System;
using Prometheus.Core.Entities;
using Prometheus.Product;
using Prometheus.Resources;
using Prometheus.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
	public class NewBookPage:IThemedPage
	{
		public string IdProdotto { get; set; }
		public string IdVariante { get; set; }
		public string CodicePrenotazione { get; set; }
		public string Valori { get; set; }
		/// <summary>
		/// Holds the most recent themed page; each GetThemedPage call replaces it.
		/// </summary>
		LoadingPage themedPage { get; set; }

        public string SelectedActivityId { get; set; }
		public bool startDateAttached { get; set; }

		public bool endDateAttached { get; set; }
        public IPopupForResult<DateTime> CalendarStart { get; set; }
        public IPopupForResult<DateTime> CalendarEnd { get; set; }
        public IPopupForResult<DateTime> CalendarAvailability { get; set; }
        public bool isModal { get; set; }

		public DateTime? FromCalendarDate { get; set;}

        /// <summary>
        /// codPren and valori default to null and are passed on unchanged.
        /// </summary>
        public NewBookPage(string idProdotto, string idVariante, string codPren = null, string valori = null)
		{
			IdProdotto = idProdotto;
			IdVariante = idVariante;
			CodicePrenotazione = codPren;
			Valori = valori;
            // Both calendar popups are created with no arguments, so each starts at today with no
            // holiday list.
            CalendarStart = new CalendarPopup().GetThemedPopup();
            CalendarEnd = new CalendarPopup().GetThemedPopup();
		}


		/// <summary>
		/// Builds a new themed page on every call, so options set afterwards need another call to
		/// take effect.
		/// </summary>
		public Page GetThemedPage(params object[] args)
		{
			themedPage = new global::Prometheus.FirstTheme.Product.NewBookPage(IdProdotto, IdVariante, CodicePrenotazione, Valori)
			{
				SelectedActivityId= SelectedActivityId,
				FromCalendarDate = FromCalendarDate
			};
			(themedPage as global::Prometheus.FirstTheme.Product.NewBookPage).isModal = this.isModal;
			// The returned page is the same instance that is kept in themedPage.
			return themedPage;
		}
	}
}
