/*
 * Shows a choice item's options as a list and applies each tap both to the options and to the
 * item. The constructor seeds SelectedOptions, builds the ListView and then calls ReloadListView.
 * ReloadListView places the options between a header row and a footer row made from the page's
 * strings. On each tap, ItemSelected flips IsSelected, keeps SelectedOptions in step and
 * recomputes Item.Value. OptionsPageDataTemplateSelector maps the header and footer objects to
 * their views and every other row to the option cell.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Lorvara.Core.Models;
using Lorvara.Core.Cells;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Pages
{
    /// <summary>
    /// Page that lists Item.Options between a header and a footer row. Picking an option updates
    /// IsSelected and Item.SelectedOptions in place, then Item.Value.
    /// </summary>
    public class LorvaraOptionSelectPage : ContentPage
    {
        ILorvaraListCheckItem Item { get; set; }
        string Header { get; set; }
        string Footer { get; set; }
        ObservableCollection<object> DataSource { get; set; }

        ListView listView { get; set; }

        public LorvaraOptionSelectPage(ILorvaraListCheckItem item, string header = null, string footer = null)
        {
            Item = item;
            // The options that start selected are the first selection.
            if (Item.SelectedOptions == null)
            {
                // A null Options gives an empty list, so ItemSelected can call Contains and Add
                // without a null check.
                Item.SelectedOptions = Item.Options?.Where(o => o.IsSelected).ToList() ?? new List<ILorvaraListCheckChildren>();
            }
            Header = header;
            Footer = footer;
            listView = new ListView();
            listView.ItemTemplate = new OptionsPageDataTemplateSelector();
            listView.SeparatorVisibility = SeparatorVisibility.None;
            listView.BackgroundColor = LorvaraFormListView.LorvaraListViewColor;
            listView.ItemSelected += ItemSelected;
            listView.HasUnevenRows = true;

            BackgroundColor = LorvaraFormListView.LorvaraListViewColor;
            Content = listView;
            ReloadListView();
        }

        public void ReloadListView()
        {
            // With no options the list shows nothing, not even the header and footer rows.
            if(Item.Options == null)
            {
                listView.ItemsSource = null;
                return;
            }

            // A new collection is built on every call, so a reload replaces the rows rather than
            // appending to them.
            DataSource = new ObservableCollection<object>();

            var header = new LorvaraHeaderObject()
            {
                Text = Header
            };

            DataSource.Add(header);

            foreach (ILorvaraListCheckChildren option in Item.Options)
            {
                option.PropertyChanged += (sender, e) =>
                {
                };
                DataSource.Add(option);
            }

            var footer = new LorvaraFooterObject()
            {
                Text = Footer
            };
            DataSource.Add(footer);

            listView.ItemsSource = DataSource;
        }

        void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var value = e.SelectedItem;

            if (value != null)
            {
                if (value is ILorvaraListCheckChildren)
                {
                    // Clearing the selection lets the same option be tapped again. The
                    // ItemSelected event this raises carries null and is ignored by the check
                    // above.
                    listView.SelectedItem = null;
                    var listCheckItem = (ILorvaraListCheckChildren)value;

                    // For multiple choice, or for a tap on an option that is already selected, the
                    // option is simply toggled. It is added to SelectedOptions when missing but
                    // not removed on deselect, so the list can hold options whose IsSelected is
                    // now false.
                    if(listCheckItem.IsSelected || Item.cellType != FormListViewCellType.ListCheckCell)
                    {
                        listView.SelectedItem = null;

                        if (!Item.SelectedOptions.Contains(listCheckItem))
                        {
                            Item.SelectedOptions.Add(listCheckItem);
                        }

                        listCheckItem.IsSelected = !listCheckItem.IsSelected;
                    }
                    else
                    {                
                        // Reached only for single choice on an unselected option; every other
                        // recorded option is cleared while a copy of the list is walked. With A
                        // selected, tapping B sets A false and B true, leaving SelectedOptions as
                        // A then B.
                        IList<ILorvaraListCheckChildren> SelectedOptions = new List<ILorvaraListCheckChildren>(Item.SelectedOptions);

                        foreach (ILorvaraListCheckChildren optionSelected in SelectedOptions)
                        {
                            if (optionSelected != listCheckItem && optionSelected != null)
                            {
                                optionSelected.IsSelected = false;
                            }
                        }

                        if (Item.SelectedOptions.Contains(listCheckItem))
                        {
                            Item.SelectedOptions.Remove(listCheckItem);
                        }

                        // In this branch the tapped option is never selected yet, so it is always
                        // re-added at the end of the list.
                        if (!listCheckItem.IsSelected)
                        {
                            Item.SelectedOptions.Add(listCheckItem);
                        }

                        listCheckItem.IsSelected = !listCheckItem.IsSelected;
                    }

                    // Value is recomputed from the item after every option tap.
                    Item.Value = ListCheckFormCell.SelectedValue(Item);
                }

                // Taps on the header and footer rows reach only this line, which clears the
                // selection.
                listView.SelectedItem = null;
            }
        }
    }

    public class OptionsPageDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate HeaderCellTemplate;
        private readonly DataTemplate FooterCellTemplate;
        private readonly DataTemplate OptionCellTemplate;

        public OptionsPageDataTemplateSelector()
        {
            HeaderCellTemplate = new DataTemplate(typeof(LorvaraHeaderView));
            FooterCellTemplate = new DataTemplate(typeof(LorvaraFooterView));
            OptionCellTemplate = new DataTemplate(typeof(ListCheckFormChildrenCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is LorvaraHeaderObject)
            {
                return HeaderCellTemplate;
            }

            if(item is LorvaraFooterObject)
            {
                return FooterCellTemplate;
            }

            // Anything that is not a header or footer object gets the option cell; there is no
            // separate case for null or hidden rows.
            return OptionCellTemplate;
        }
    }

}
