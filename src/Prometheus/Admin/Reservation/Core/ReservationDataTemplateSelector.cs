/*
 * Chooses the list cell for each reservation item: a loader cell, a block cell, or a normal
 * reservation cell.
 */
using Xamarin.Forms;

namespace Prometheus.Admin.Reservation.Core
{
	public class ReservationDataTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate ReservationCellTemplate;
		readonly DataTemplate BloccoCellTemplate;
		readonly DataTemplate LoaderCellTemplate;

		public ReservationDataTemplateSelector()
		{
			ReservationCellTemplate = new DataTemplate(typeof(NewReservationCell));
			BloccoCellTemplate = new DataTemplate(typeof(BloccoCell));
			LoaderCellTemplate = new DataTemplate(typeof(Chat.BraviroChatWD.CustomCells.LoaderCell));
		}

		/// <summary>
		/// A loader item wins over tipo, so a loader whose tipo is "blocco" still gets the loader
		/// cell. Items that are not Reservation get null.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var reservation = item as Reservation;
			if (reservation == null)
				return null;
			
			if (!reservation.IsLoader)
			{
				if (reservation.tipo == "blocco")
				{
					return BloccoCellTemplate;
				}
				else return ReservationCellTemplate;
			}
			else return LoaderCellTemplate;
			
		}


	}
}
