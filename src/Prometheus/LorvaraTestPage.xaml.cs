/*
 * Builds a sample form screen entirely in code to try out the Lorvara form list. Two sections are
 * assembled, one with the standard field cells and one that wraps a custom view. Both are assigned
 * to a LorvaraFormListView that fills the page and is then reloaded. The button in the second
 * section runs the list's CheckFields.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus {
    public partial class LorvaraTestPage : ContentPage {
        public LorvaraTestPage() {
            InitializeComponent();

            var listSections = new List<ILorvaraListViewSection>();

            // Every cell in this section is marked IsNecessary and uses the same NecessaryLabel
            // text.
            var testSection = new FormListViewSection {
                SectionTitle = "title",
                SectionFooter = "Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Aenean commodo ligula eget dolor. Aenean massa."
            };

            var items = new List<ILorvaraListViewItem>();
            // This cell is built disabled with a preset value, unlike the cells that start enabled
            // or empty.
            var itemEntry = new LorvaraTextObject {
                Text = "Text Field",
                Value = "valore",
                NecessaryLabel = "Questo campo è obbligatorio",
                IsNecessary = true,
                IsEnabled = false
            };

            items.Add(itemEntry);

            var itemMultilinea = new LorvaraTextAreaObject {
                Text = "Text Area",
                NecessaryLabel = "Questo campo è obbligatorio",
                IsNecessary = true
            };

            items.Add(itemMultilinea);

            // The preset date is given as a "yyyy-MM-dd HH:mm:ss" string.
            var itemDataPicker = new LorvaraDateObject {
                Text = "Date picker cell",
                NecessaryLabel = "Questo campo è obbligatorio",
                IsNecessary = true,
                PlaceHolder = "Seleziona una data...",
                Value = "1976-04-09 22:10:00",
                IsEnabled = true
            };

            items.Add(itemDataPicker);

            var itemRangePicker = new LorvaraRangeObject {
                Text = "Range cell",
                FirstLabelText = "Primo valore:",
                SecondLabelText = "Secondo valore:",
                NecessaryLabel = "Questo campo è obbligatorio",
                IsNecessary = true
            };

            items.Add(itemRangePicker);
            
            // Six children; i % 2 == 0 preselects the even ones, 0, 2 and 4.
            var childrens = new List<ILorvaraListCheckChildren>();
            for(var i=0;i<6;i++) {
                var child = new LorvaraListCheckChildrenObject {
                    Text = "Children #" + i,
                    IsSelected = (i % 2 == 0),
                    CheckedImage = "checkBig.png"
                };
                childrens.Add(child);
            }
            
            // The same cell class serves both list kinds; cellType selects the multi-select cell
            // here and ListCheckCell for the second list.
            var itemMultiListCheck = new LorvaraListCheckObject {
                Text = "Multi List Check",
                cellType = FormListViewCellType.MultiListCheckCell,
                Options = childrens,
                NecessaryLabel = "Questo campo è obbligatorio",
                IsNecessary = true,
                IsEnabled = false
            };
            
            items.Add(itemMultiListCheck);

            // The same six children, but with none preselected.
            var childrens2 = new List<ILorvaraListCheckChildren>();
            for(var i=0;i<6;i++) {
                var child = new LorvaraListCheckChildrenObject {
                    Text = "Children #" + i,
                    CheckedImage = "checkBig.png"
                };
                childrens2.Add(child);
            }
            
            var itemListCheck = new LorvaraListCheckObject {
                Text = "List Check",
                cellType = FormListViewCellType.ListCheckCell,
                Options = childrens2,
                NecessaryLabel = "Questo campo è obbligatorio",
                IsNecessary = true
            };
            
            items.Add(itemListCheck);

            testSection.DataSource = items;

            listSections.Add(testSection);
            
            var testSectionView = new FormListViewSection {
                SectionTitle = "Altra section con view custom",
                SectionFooter = "Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Aenean commodo ligula eget dolor. Aenean massa."
            };
            
            var itemsView = new List<ILorvaraListViewItem>();
            // Configs.MainColors needs at least one entry for index 0.
            var customView = new BorderedButton {
                MainColor = Configs.MainColors[0],
                Text = "Bottone di prova",
            };
             // LorvaraCustomViewObject lets any view sit in a section as a list item.
             var itemCustomView = new LorvaraCustomViewObject {
                 CustomView = customView,
             };
             
             itemsView.Add(itemCustomView);
             
             testSectionView.DataSource = itemsView;
             
             listSections.Add(testSectionView);

             var listview = new LorvaraFormListView {
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.FillAndExpand
             };

             // Sections are assigned before ReloadListView, which runs only after the list is
             // placed in the page content.
             listview.Sections = listSections;

             var stackLauyout = new StackLayout {
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.FillAndExpand
             };

             stackLauyout.Children.Add(listview);

             Content = stackLauyout;
             listview.ReloadListView();
             // Wired last, so the button calls CheckFields on the fully built list.
             customView.Clicked += (sender, e) => { listview.CheckFields(); };
        }
    }
}
