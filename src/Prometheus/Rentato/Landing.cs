using System.Collections.Generic;
using Prometheus.Core;
using Valsaria.UI.Pages;

namespace Prometheus.Rentato
{
    /// <summary>
    /// Landing page of the Rentato app. Declining the admin prompt here goes on to the professionals' side.
    /// </summary>
    public class Landing : LoadingPage
    {
        /// <summary>
        /// Switches the customer type to professional and opens its page, as the menu's Renta switch does.
        /// </summary>
        public void GoProfessionisti()
        {
            global::Prometheus.Core.Configs.TipoCliente = "1";
            global::Prometheus.Core.Configs.AsyncInitialize(new Dictionary<string, string>());
            var url = global::Prometheus.Core.Configs.UrlProfessionisti;
            ((global::Prometheus.Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl(string.IsNullOrWhiteSpace(url) ? "/dynamicpage/homepage" : url);
        }
    }
}
