/*
 * Theme dispatcher for the new-application screen. It keeps the Candidatura list given at
 * construction, null by default, and hands it to the FirstTheme NewCandidaturePage whenever the
 * themed page is requested, whatever the current theme.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product;
using System.Collections.Generic;
using Xamarin.Forms;

using Valsaria.UI.Themes;

namespace Prometheus.Product
{
    public class NewCandidaturePage : IThemedPage
    {
        #region Properties
        List<Candidatura> Candidature { get; set; }
        #endregion

        public NewCandidaturePage(List<Candidatura> reservations = null)
        {
            // The list is stored by reference, and a null argument is passed on unchanged.
            Candidature = reservations;
        }

        public Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {                
                default:
                    return new FirstTheme.Product.NewCandidaturePage(Candidature);
            }
        }
    }
}
