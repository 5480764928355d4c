/*
 * Chooses the cell template a reservation list shows for each item. A PrenotazioneNew gets the
 * reservation cell unless its IsLoader flag is set, in which case it gets the loader cell. Any
 * other item, including null, gets no template. Both templates are built once in the constructor
 * and reused for every item.
 */
using Xamarin.Forms;
using Valsaria.UI.Themes;
using Prometheus.Admin.Chat.BraviroChatWD.CustomCells;
using Prometheus.Core.Entities;

namespace Prometheus.Product.Core {
    public class ReservationUserDataTemplateSelector : Xamarin.Forms.DataTemplateSelector {

        private readonly DataTemplate ReservationCellTemplate;
        private readonly DataTemplate LoaderCellTemplate;

        public ReservationUserDataTemplateSelector() {

            this.ReservationCellTemplate = new DataTemplate(typeof(UserReservationCell));
            this.LoaderCellTemplate = new DataTemplate(typeof(LoaderCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, Xamarin.Forms.BindableObject container) {
            if ((item as PrenotazioneNew) == null)
                return null;

            if (!(item as PrenotazioneNew).IsLoader)
                return ReservationCellTemplate;

            return LoaderCellTemplate;
        }
    }
}
