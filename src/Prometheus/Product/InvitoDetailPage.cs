/*
 * Theme dispatcher for the invitation detail screen. It stores the booking, the order id and a
 * success-alert flag at construction and, when GetThemedPage is called, builds the FirstTheme
 * InvitoDetailPage from them. Every value of Configs.CurrentTheme reaches the default branch.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product;
using Xamarin.Forms;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
    public class InvitoDetailPage : IThemedPage
    {
        #region Properties
        public PrenotazioneNew CurrentPrenotazione { get; set; }
        string IdOrder { get; set; }
        bool DisplaySuccessAlert { get; set; }
        #endregion

        public InvitoDetailPage(PrenotazioneNew currentPrenotazione, string idOrder, bool displaySuccessAlert = false)
        {
            CurrentPrenotazione = currentPrenotazione;
            IdOrder = idOrder;
            DisplaySuccessAlert = displaySuccessAlert;
        }

        public Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                default:
                    // The second constructor argument is always null here, and the args passed to
                    // GetThemedPage are not used.
                    return new FirstTheme.Product.InvitoDetailPage(CurrentPrenotazione, null, IdOrder, DisplaySuccessAlert);
            }
        }
    }
}
