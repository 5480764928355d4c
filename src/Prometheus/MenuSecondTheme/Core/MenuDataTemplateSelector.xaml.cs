/*
 * Chooses the cell layout for each menu list entry by checking the entry's runtime type. It
 * returns one of five templates, which the constructor builds once and every call then reuses.
 */
using Prometheus.Core.Navigation;
using Prometheus.MenuFirstTheme.Core;
using Xamarin.Forms;

namespace Prometheus.MenuSecondTheme.Core
{
    /// <summary>
    /// MenuDataTemplateSelector
    /// </summary>
    public class MenuDataTemplateSelector : DataTemplateSelector {

        readonly DataTemplate SearchBarTemplate;
        readonly DataTemplate SeparatorCellTemplate;
        readonly DataTemplate MenuItemTemplate;
        readonly DataTemplate MenuSubItemTemplate;
        readonly DataTemplate FooterItemTemplate;

        public MenuDataTemplateSelector()
        {
            SearchBarTemplate = new DataTemplate(typeof(MenuSearchCell));
            SeparatorCellTemplate = new DataTemplate(typeof(MenuSeparatorCell));
            MenuItemTemplate = new DataTemplate(typeof(MenuViewCell));
            MenuSubItemTemplate = new DataTemplate(typeof(MenuSubViewCell));
            FooterItemTemplate = new DataTemplate(typeof(MenuFooterCell));
        }

        /// <summary>
        /// The checks run in order, so an item that matches more than one type gets the first
        /// match. Anything unmatched falls back to the plain menu row template, and so does a null
        /// item, because `is` is false for null.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            if(item is SeparatorListItem)
			return SeparatorCellTemplate;
            if(item is FooterListItem)
			return FooterItemTemplate;
            if (item is MenuSearchItem)
                return SearchBarTemplate;
            if(item is MenuSubItem)
				return MenuSubItemTemplate;

            // it returns template of Menu
            return MenuItemTemplate;
        }
    }
}
