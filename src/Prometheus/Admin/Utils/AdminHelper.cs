using Prometheus.Admin.Customers;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Navigation;
using Xamarin.Forms;

namespace Prometheus.Admin.Utils
{
    public static class AdminHelper
    {
        /// <summary>
        /// Shows the action sheet of one customer (call, profile, forms, cart, orders, chat,
        /// credit). The sheet belongs to the customer list, so one is opened first unless the
        /// given page already is one.
        /// </summary>
        public static async void ShowCustomerActionsPopup(Page page, Clienti cliente, Clienti clientePadre, TaggedCustomerPicker picker)
        {
            var listPage = page as CustomerListPage;
            if (listPage == null)
            {
                listPage = new CustomerListPage(picker);
                await ControllerPage.PushNewPage(listPage);
            }
            listPage.OpenMenuCliente(cliente, clientePadre);
        }
    }
}
