/*
 * Template selector that returns ImageTemplate for every item, whatever the item or its container.
 */
using Xamarin.Forms;

namespace Prometheus.Media
{
    public class MediaGridPageDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageTemplate { get; set; }
       
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return ImageTemplate;
        }
    }

}
