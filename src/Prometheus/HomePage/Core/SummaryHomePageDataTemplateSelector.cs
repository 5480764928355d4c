/*
 * Chooses the list cell for home-page summary items: a TesseraPunti element gets one of two cell
 * templates depending on Configs.IsUserLogged, and anything else gets no template. Both templates
 * are built once in the constructor and reused for every item.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Xamarin.Forms;
namespace Prometheus.HomePage.Core
{
    public class SummaryHomePageDataTemplateSelector: DataTemplateSelector
    {
        private readonly DataTemplate TesseraTemplate;
        private readonly DataTemplate UnloggedTesseraTemplate;
        public SummaryHomePageDataTemplateSelector()
        {
            TesseraTemplate = new DataTemplate(typeof(TesseraPuntiCell));
            UnloggedTesseraTemplate = new DataTemplate(typeof(UnloggedTesseraPuntiCell));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not SummaryElement, and summaries of any other element type, fall
            // through to null, so only TesseraPunti items get a cell.
            var summary = item as SummaryElement;
            if (summary != null)
            {
                if (summary.ElementType == SummaryElementType.TesseraPunti && Configs.IsUserLogged)
                {
                    return TesseraTemplate;
                }
                if(summary.ElementType == SummaryElementType.TesseraPunti && !Configs.IsUserLogged)
                {
                    return UnloggedTesseraTemplate;
                }
                return null;
            }
            return null;
        }
    }
}
