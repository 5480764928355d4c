/*
 * Chooses the cell layout for each row of the side menu list from the row object's runtime type
 * and, for some types, a boolean flag on it. The constructor builds one DataTemplate per cell
 * kind, and OnSelectTemplate hands back one of those instances on every call. The type checks run
 * in a fixed order and the first match wins. Anything unmatched, including a null item, gets the
 * plain menu item template.
 */
using System;
using Prometheus.Core.Navigation;
using Xamarin.Forms;

namespace Prometheus.MenuThirdTheme.Core
{
    /// <summary>
    /// Utilizzato per scegliere il template del Menu
    /// </summary>
    public class MenuDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Barra di ricerca
        /// </summary>
        private readonly DataTemplate SearchBarTemplate;
        /// <summary>
        /// The remaining templates need no summary each; every one wraps a single cell class and is
        /// created only once, in the constructor.
        /// </summary>
        private readonly DataTemplate SeparatorCellTemplate;
        private readonly DataTemplate LineaCellTemplate;
        private readonly DataTemplate MenuItemTemplate;
        private readonly DataTemplate MenuItemHeaderTemplate;
        private readonly DataTemplate MenuItemButtonTemplate;
        private readonly DataTemplate MenuSubItemTemplate;
        private readonly DataTemplate MenuSubItemHeaderTemplate;
        private readonly DataTemplate FooterItemTemplate;
        /// <summary>
        /// Building the templates once means rows of the same kind always get the same DataTemplate
        /// instance, which Xamarin.Forms needs on Android when a selector is used for ListView
        /// recycling.
        /// </summary>
        public MenuDataTemplateSelector()
        {
            SearchBarTemplate = new DataTemplate(typeof(MenuSearchCell));
            SeparatorCellTemplate = new DataTemplate(typeof(MenuSeparatorCell));
            LineaCellTemplate = new DataTemplate(typeof(MenuLineaCell));
            MenuItemTemplate = new DataTemplate(typeof(MenuViewCell));
            MenuItemButtonTemplate = new DataTemplate(typeof(MenuViewCellButton));
            MenuItemHeaderTemplate = new DataTemplate(typeof(MenuViewCellHeader));
            MenuSubItemTemplate = new DataTemplate(typeof(MenuSubViewCell));
            MenuSubItemHeaderTemplate = new DataTemplate(typeof(MenuSubViewCellHeader));
            FooterItemTemplate = new DataTemplate(typeof(MenuFooterCell));
        }

        /// <summary>
        /// Seleziono il template corrispondente in base al tipo di Item
        /// </summary>
        /// <param name="item">Item della lista Menu</param>
        /// <param name="container">Bindable Object</param>
        /// <returns>DataTemplate corrispondente</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Separators split on the linea flag: true gives the thin line cell, any other value
            // gives the spacer-style separator cell.
            if (item is SeparatorListItem)
                if (((SeparatorListItem) item).linea == true)
                {
                    return LineaCellTemplate;
                }
                else
                    return SeparatorCellTemplate;
            else
            {
                if (item is MenuSubItem)
                {
                    // Sub items with MenuDinamico true use the normal sub item cell; otherwise
                    // they are shown with the header-style sub item cell.
                    if (((MenuSubItem)item).MenuDinamico == true)
                    {
                        return MenuSubItemTemplate;
                    }
                    else
                    {
                        return MenuSubItemHeaderTemplate;
                    }
                }
                else
                if (item is MenuListItem)
                {
                    // MenuDinamico is checked before IsButton, so an item with both set to true
                    // still gets MenuItemTemplate, not the button cell. An item with both false
                    // falls through to the header cell.
                    if (((MenuListItem)item).MenuDinamico == true)
                    {
                        return MenuItemTemplate;
                    } else
                    if (((MenuListItem)item).IsButton == true)
                    {
                        return MenuItemButtonTemplate;
                    } else
                        return MenuItemHeaderTemplate;
                }
                else
                {
                    // Footer and search items are the last specific cases. A null item fails every
                    // "is" test and so also reaches the final MenuItemTemplate fallback.
                    if (item is FooterListItem)
                    {
                        return FooterItemTemplate;
                    }
                    else 
                    if (item is MenuSearchItem)
                    {
                        return SearchBarTemplate;
                    }
                    else
                        return MenuItemTemplate;
                    }
            }
        }
    }
}
