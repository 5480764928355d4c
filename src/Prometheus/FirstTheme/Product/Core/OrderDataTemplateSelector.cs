/*
 * Picks the cell template for each list item. A PrenotazioneNew whose tipo is exactly "order" gets
 * a ReservationCell. Any other PrenotazioneNew, including one with a null or blank tipo, gets an
 * InvitoCell. Null and any other item type fall back to the ReservationCell template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Utils;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Navigation;
using Prometheus.UtilityPages;
using Prometheus.FirstTheme.Resources;

namespace Prometheus.FirstTheme.Product.Core
{
    public class OrderDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate OrderTemplate;
        private readonly DataTemplate InvitoTemplate;

        /// <summary>
        /// Both templates are built once here and returned on every call instead of being created
        /// per item.
        /// </summary>
        public OrderDataTemplateSelector()
        {
            // Retain instances!
            this.OrderTemplate = new DataTemplate(typeof(ReservationCell));
            this.InvitoTemplate = new DataTemplate(typeof(InvitoCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null && item is global::Prometheus.Core.Entities.PrenotazioneNew)
            {
                if (!string.IsNullOrWhiteSpace(((global::Prometheus.Core.Entities.PrenotazioneNew)item).tipo) && ((global::Prometheus.Core.Entities.PrenotazioneNew)item).tipo == "order")
                    return OrderTemplate;
                else
                    return InvitoTemplate;
            }
            // Null items and items of any other type use the order template.
            return OrderTemplate;
        }
    }
}
