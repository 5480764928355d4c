/*
 * Defines a customer list row built from XAML, plus a template selector that gives every item the
 * same SpesaCell template.
 */
using Xamarin.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus.Admin.Customers.Core
{
    public partial class SpesaCell : ViewCellSelectionStyleNone
    {
        public SpesaCell()
        {
            InitializeComponent();
        }

    }
    public class SpesaDataTemplateSelector : DataTemplateSelector
    {

        readonly DataTemplate MovCellNormalTemplate;

        public SpesaDataTemplateSelector()
        {
            MovCellNormalTemplate = new DataTemplate(typeof(SpesaCell));

        }

        /// <summary>
        /// Ignores the item and the container and returns the single template created in the
        /// constructor.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return MovCellNormalTemplate;
        }
    }
}
