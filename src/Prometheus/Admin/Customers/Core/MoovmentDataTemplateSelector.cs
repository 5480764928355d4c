/*
 * Chooses the list cell for each movement. Items that are not Movimento get no template. Reversed
 * movements use the deleted cell, CARICO and SCARICO movements use the cell offering reversal, and
 * all others use the cell without actions. The three templates are built once and reused for every
 * item.
 */
using Xamarin.Forms;
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Prometheus.Core.Utils;

namespace Prometheus.Admin.Customers.Core
{
    public class MoovmentDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate MovCellNormalTemplate;
        private readonly DataTemplate MovCellNormalNoActionTemplate;
        private readonly DataTemplate MovCellDeletedTemplate;

        public MoovmentDataTemplateSelector()
        {
            MovCellNormalTemplate = new DataTemplate(typeof(MovNormalCell));
            MovCellNormalNoActionTemplate = new DataTemplate(typeof(MovNormalCellNoAction));
            MovCellDeletedTemplate = new DataTemplate(typeof(MovDeletedCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            var movimento = item as Movimento;

            if (movimento == null)
            {
                return null;
            }

            if (movimento.Stornato) 
            {
                return MovCellDeletedTemplate;
            }

            if (movimento.causale == "CARICO" || movimento.causale == "SCARICO")
            {
                return MovCellNormalTemplate;
            }

            return MovCellNormalNoActionTemplate;

        }
    }
}
