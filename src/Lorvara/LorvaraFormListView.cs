/*
 * Builds a form from typed row objects grouped into sections and shows them in one inner list
 * view. Callers add sections, then rows through the Add methods. Each row goes into the last
 * section's own list, and nothing shows until ReloadListView flattens every non-empty section into
 * one observable collection, with a header row before and a footer row after its items.
 * CheckFields and GetAllValues walk the section lists rather than the displayed collection, and
 * use reflection to recurse into any property that holds a row or a sequence of rows. Taps pass
 * from the inner list to CellSelected, and a tapped select row with options and an arrow opens an
 * option page.
 */
using System.Linq;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using Xamarin.Forms;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Models;
using System.Reflection;
using Valsaria.UI.Widgets;
using Lorvara.Core.Pages;
using Lorvara.Core;
using Lorvara.Core.Cells;

namespace Lorvara
{
    public class LorvaraFormListView : ContentView
    {
        /// <summary>
        /// Static and mutable, so it is shared by every instance. It is applied to the inner list
        /// on each reload, so a change shows in any form at its next ReloadListView.
        /// </summary>
        public static Xamarin.Forms.Color LorvaraListViewColor = Xamarin.Forms.Color.FromHex("#efeff4");

        /// <summary>
        /// Stays null until the first Add call or ClearAll. The Add helpers only work while this is
        /// a List&lt;FormListViewSection&gt;. Assigning any other collection type makes AddSection
        /// skip new sections and AddToForm drop new rows.
        /// </summary>
        public IEnumerable<ILorvaraListViewSection> Sections { get; set; }

        /// <summary>
        /// Copied into each row passed to AddToForm whose NecessaryLabel is null. Rows already
        /// added keep the value they got.
        /// </summary>
        public string DefaultNecessaryLabel { get; set; }


        //==========================-- Internal ListView --============================
        FormListView LorvaraListView { get; set; }

        /// <summary>
        /// Builds a fresh collection on every call, so rows added to sections after a reload show
        /// only after the next call. shadow is copied into SkipValue on every displayed row,
        /// headers and footers included. CheckFields sets it back to false on the rows it visits.
        /// </summary>
        public void ReloadListView(bool shadow = false)
        {

            // With no sections the inner list gets a null source and shows nothing.
            if (Sections == null)
            {
                LorvaraListView.ItemsSource = null;
                return;
            }

            // This collection, not the section lists, is what the iOS handlers and
            // ShowHideNecessaryLabel edit. Rows inserted into it never reach the sections.
            var DataSource = new ObservableCollection<ILorvaraListViewItem>();

            LorvaraListView.HasUnevenRows = true;
            LorvaraListView.BackgroundColor = LorvaraListViewColor;

            foreach (ILorvaraListViewSection section in Sections)
            {
                // An empty section gets no header or footer either. Example: sections holding 2, 0
                // and 3 items give (1+2+1) + 0 + (1+3+1) = 9 displayed rows.
                if (section.DataSource.Count() == 0)
                    continue;

                //Create the list of collection
                List<ILorvaraListViewItem> innerDataSource = new List<ILorvaraListViewItem>();
                //Add header
                innerDataSource.Add(new LorvaraHeaderObject()
                {
                    Text = section.SectionTitle
                });
                //Add datasource
                innerDataSource.AddRange(section.DataSource);
                //Add footer
                innerDataSource.Add(new LorvaraFooterObject()
                {
                    Text = section.SectionFooter
                });

                //Add datasource to general
                foreach (ILorvaraListViewItem item in innerDataSource)
                {
                    //On iOS, when displaying the keyboard, table's rows does not change size,
                    //keeping necessary labels hidden
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // The handler captures this call's DataSource, so toggling
                        // ShowNecessaryLabel on a row inserts or removes the row after it in the
                        // collection on screen.
                        item.PropertyChanged += (sender, e) =>
                        {
                            if (e.PropertyName == "ShowNecessaryLabel")
                            {
                                ILorvaraListViewItem item2 = (ILorvaraListViewItem)sender;
                                ShowHideNecessaryLabel(item2, DataSource);
                            }
                        };
                    }
                    item.SkipValue = shadow;
                    DataSource.Add(item);
                }
            }

            // The source is assigned only after it is fully built.
            LorvaraListView.ItemsSource = DataSource;
        }

        /// <summary>
        /// Raised for every non-null selection, before any navigation this class does itself.
        /// </summary>
        public EventHandler<SelectedItemChangedEventArgs> CellSelected { get; set; }

        private void LorvaraListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (CellSelected != null)
            {
                CellSelected(sender, e);
            }
            var item = e.SelectedItem;
            if (item is ILorvaraListCheckItem)
            {
                var listCheck = (ILorvaraListCheckItem)item;
                // Navigation needs both a non-null option list and ShowRightArrow. A check row
                // without the arrow does nothing beyond the CellSelected call.
                if (listCheck.Options != null && listCheck.ShowRightArrow)
                {
                    // The push is not awaited. The page receives the row object itself and its
                    // Text.
                    Navigation.PushAsync(new LorvaraOptionSelectPage(listCheck, listCheck.Text));
                }
            }
        }

        //==========================-- Validation Logic --============================

        public bool CheckFields()
        {
           // Validates the section lists, not the displayed rows, so Sections must be non-null
           // here or the loop throws.
           return CheckFields(this.Sections);
        }

        /// <summary>
        /// Keeps the row right after item in step with the label state. When the label is shown on
        /// a necessary row, a new necessary row goes in after it, unless the next row is Special.
        /// Example: item at index 3 of 6 rows, next row not Special, gives an insert at 4. When the
        /// label is hidden, a Special row at index 4 is removed.
        /// </summary>
        public void ShowHideNecessaryLabel(ILorvaraListViewItem item, ObservableCollection<ILorvaraListViewItem> dataSource)
        {
            var index = dataSource.IndexOf(item);
            if (item.ShowNecessaryLabel && item.IsNecessary)
            {
                //If the item is last or if the item is a special item.
                if (dataSource.Count == index + 1 || dataSource[index + 1].cellType != FormListViewCellType.Special)
                {
                    LorvaraNecessaryObject necessaryItem = new LorvaraNecessaryObject();
                    necessaryItem.NecessaryLabel = item.NecessaryLabel;
                    dataSource.Insert(index + 1, necessaryItem);
                }
            }
            else if (dataSource.Count > index + 1 && dataSource[index + 1].cellType == FormListViewCellType.Special)
            {
                dataSource.RemoveAt(index + 1);
            }
        }

        /// <summary>
        /// flag is passed from section to section, so one invalid field in any section makes the
        /// result false.
        /// </summary>
        public bool CheckFields(IEnumerable<ILorvaraListViewSection> ListSections, bool flag = true)
        {
            foreach (ILorvaraListViewSection section in ListSections)
            {
                flag = CheckFields(section.DataSource, flag);
            }

            return flag;
        }

        /// <summary>
        /// flag is only ever set to false or passed through, so it cannot turn true again. Example:
        /// fields valid, invalid, valid give true, false, false. Every visible field is still
        /// visited, so all labels are updated.
        /// </summary>
        public bool CheckFields(IEnumerable<ILorvaraListViewItem> DataSource, bool flag = true)
        {
            //Iterate 
            foreach (var field in DataSource)
            {
                // SkipValue is cleared even on invisible fields, so a shadow reload is undone by
                // the first check.
                field.SkipValue = false;
                // Invisible fields are skipped together with their nested rows, and their label
                // state is left as it was.
                if (field.IsVisible)
                {
                    if (field.IsNecessary && !field.IsValid)
                    {
                        // IsValid is false on this branch, so this stores false.
                        flag = field.IsValid;
                        field.ShowNecessaryLabel = true;
                    }
                    else
                    {
                        field.ShowNecessaryLabel = false;
                    }

                    //If the object has properties aside from the two used properties above, check them as well
                    foreach (var info in field.GetType().GetRuntimeProperties())
                    {
                        // Every property of the runtime type is read by reflection. A property
                        // holding a sequence of rows is checked as a whole, and a single row is
                        // wrapped in a one-item list so the same overload handles it.
                        if (info.GetValue(field) is IEnumerable<ILorvaraListViewItem>)
                        {
                            flag = CheckFields((IEnumerable<ILorvaraListViewItem>)info.GetValue(field), flag);
                        }
                        else if (info.GetValue(field) is ILorvaraListViewItem)
                        {
                            var list = new List<ILorvaraListViewItem>();
                            list.Add((ILorvaraListViewItem)info.GetValue(field));

                            flag = CheckFields(list, flag);
                        }
                    }
                }
            }

            return flag;

        }

        /// <summary>
        /// Returns the first match in section order, hidden rows included. Only top-level rows are
        /// searched, not rows nested in properties. Returns null when no row has the tag.
        /// </summary>
        public ILorvaraListViewItem GetItemByTag(string tag)
        {
            foreach (ILorvaraListViewSection section in Sections)
            {
                foreach (var field in section.DataSource)
                {
                    if (field.Tag == tag)
                    {
                        return field;
                    }
                }
            }
            return null;
        }
        

        /// <summary>
        /// Collects Tag to Value pairs from every section, in section order.
        /// </summary>
        public Dictionary<string, string> GetAllValues()
        {
            return GetAllValues(Sections);
        }

        public Dictionary<string, string> GetAllValues(IEnumerable<ILorvaraListViewSection> ListSections, Dictionary<string, string> res = null)
        {
            var dict = new Dictionary<string, string>();
            // One dictionary is threaded through all sections, so a tag repeated in a later
            // section overwrites the earlier value.
            foreach (ILorvaraListViewSection section in ListSections)
            {
                dict = GetAllValues(section.DataSource, dict);
            }
            return dict;
        }

        /// <summary>
        /// Visible rows with a non-blank tag contribute their Value, which may be null. Nested rows
        /// found by reflection add to the same dictionary.
        /// </summary>
        public Dictionary<string, string> GetAllValues(IEnumerable<ILorvaraListViewItem> DataSource, Dictionary<string , string> res = null)
        {

            if (res == null)
                res = new Dictionary<string, string>();

            foreach (var field in DataSource)
            {
                if (field.IsVisible)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(field.Tag))
                        {
                            // The indexer overwrites, so with duplicate tags the last visited row
                            // wins.
                            res[field.Tag] = field.Value;
                        }

                        //If the item has properties aside from TAG and VALUE, iterate this method.
                        foreach (var info in field.GetType().GetRuntimeProperties())
                        {
                            if (info.GetValue(field) is IEnumerable<ILorvaraListViewItem>)
                            {
                                res = GetAllValues((IEnumerable<ILorvaraListViewItem>)info.GetValue(field), res);
                            }
                            else if (info.GetValue(field) is ILorvaraListViewItem)
                            {
                                var list = new List<ILorvaraListViewItem>();
                                list.Add((ILorvaraListViewItem)info.GetValue(field));

                                res = GetAllValues(list, res);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If reading any row or property throws, the walk stops and returns what
                        // has been gathered so far. Earlier fields and sections keep their
                        // entries.
                        return res;
                    }
                }
            }

            return res;
        }

        //==========================-- Constructors --============================

        public LorvaraFormListView()
        {
            // Sections stays null here. The first Add call or ClearAll creates it.
            LorvaraListView = new FormListView();
            // The inner list clears its selection after each tap, so this runs once per tap.
            LorvaraListView.CellSelected += LorvaraListView_ItemSelected;
            Content = LorvaraListView;
        }

        /// <summary>
        /// Called at the start of every Add path, so callers never need to create Sections first.
        /// </summary>
        void InitializeIfNeeded()
        {
            if(!IsInitiallized)
            {
                Initialize();
            }
        }

        bool IsInitiallized
        {
            get
            {
                return Sections != null;
            }
        }

        /// <summary>
        /// Always replaces Sections with a new empty list, whatever was there before.
        /// </summary>
        void Initialize()
        {
            Sections = new List<FormListViewSection>();
        }

        /// <summary>
        /// Drops all sections and rows. The displayed list keeps its old rows until ReloadListView
        /// runs.
        /// </summary>
        public void ClearAll()
        {
            Initialize();
        }

        /// <summary>
        /// Each new section starts with a List&lt;ILorvaraListViewItem&gt;, which is the type
        /// GetLastSectionDataSource casts to, and becomes the target of later rows.
        /// </summary>
        public void AddSection(string title = null, string footer = null)
        {
            InitializeIfNeeded();

            var section = new FormListViewSection()
            {
                DataSource = new List<ILorvaraListViewItem>(),
                SectionTitle = title,
                SectionFooter = footer
            };

            AddSection(section);
        }

        public void AddSection(FormListViewSection section)
        {
            InitializeIfNeeded();

            // A section is only added while Sections is the list created by Initialize.
            if (Sections is List<FormListViewSection>)
            {
                var list = (List<FormListViewSection>)Sections;
                list.Add(section);

            }
        }

        /// <summary>
        /// Returns the most recently added section, or null when there is none or Sections is
        /// another collection type.
        /// </summary>
        FormListViewSection GetLastSection()
        {
            if(Sections != null && Sections is List<FormListViewSection> && ((List<FormListViewSection>)Sections).Count > 0){
                return ((List<FormListViewSection>)Sections)[((List<FormListViewSection>)Sections).Count - 1];
            }
            return null;
        }

        List<ILorvaraListViewItem> GetLastSectionDataSource()
        {
            var lastList = GetLastSection();
            if(lastList != null)
            {
                // The cast requires a List<ILorvaraListViewItem>. A section whose data source is
                // another collection type throws an InvalidCastException here.
                return (List<ILorvaraListViewItem>)lastList.DataSource;
            }
            return null;
        }

        /// <summary>
        /// Rows always go into the last section. Before any AddSection, including right after
        /// ClearAll, the row is dropped without notice.
        /// </summary>
        public void AddToForm(ILorvaraListViewItem item)
        {
            InitializeIfNeeded();

            if (GetLastSection() == null || GetLastSectionDataSource() == null)
            {
                return;
            }

            // A label set on the row itself wins over the form default.
            if (item.NecessaryLabel == null)
            {
                item.NecessaryLabel = this.DefaultNecessaryLabel;
            }

            // The list is fetched again here, and it is the same object checked above.
            GetLastSectionDataSource().Add(item);
        }

        //===================-- Controllers --===============================

        public void AddTextRow(string tag, string title, string fieldValue = null, bool isNecessary = false, bool isEnabled = true, bool hide = false, Action<string> valueChanged = null)
        {
            // Called here as well as in AddToForm, so the result is the same either way.
            InitializeIfNeeded();

            var field = new LorvaraTextObject()
            {
                Tag = tag,
                Text = title,
                Value = fieldValue,
                IsNecessary = isNecessary,
                IsEnabled = isEnabled
            };

            if(hide)
            {
                field.IsVisible = false;
            }

            // The handler reacts only to later Value changes, so the initial fieldValue does not
            // trigger it.
            if(valueChanged != null)
            {
                field.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Value")
                    {
                        valueChanged?.Invoke(field.Value);
                    }
                };
            }

            AddToForm(field);
        }

        public void AddTextArea(string tag, string title, string fieldValue = null, bool isNecessary = false, bool isEnabled = true, bool hide = false)
        {
            var field = new LorvaraTextAreaObject()
            {
                Tag = tag,
                Text = title,
                Value = fieldValue,
                IsNecessary = isNecessary,
                IsEnabled = isEnabled
            };

            if (hide)
            {
                field.IsVisible = false;
            }

            AddToForm(field);
        }

        /// <summary>
        /// The string overloads mark every option unchecked, then follow the same path as the pair
        /// overloads.
        /// </summary>
        public void AddSelectField(string tag, string title, List<string> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool hide = false)
        {
            AddSelectField(tag, title, options, isNecessary, valueChanged, false, hide);
        }

        public void AddMultiSelectField(string tag, string title, List<string> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool hide = false)
        {
            AddSelectField(tag, title, options, isNecessary, valueChanged, true, hide);
        }

        void AddSelectField(string tag, string title, List<string> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool multipleSelectionEnabled = false, bool hide = false)
        {
            var listOptions = new List<KeyValuePair<string, bool>>();
            if (options != null && options.Count > 0)
            {
                foreach (string text in options)
                {
                    listOptions.Add(new KeyValuePair<string, bool>(text, false));
                }
            }

            AddSelectField(tag, title, listOptions, isNecessary, valueChanged, multipleSelectionEnabled, hide);
        }

        public void AddSelectField(string tag, string title, List<KeyValuePair<string,bool>> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool hide = false)
        {
            AddSelectField(tag, title, options, isNecessary, valueChanged, false, hide);
        }

        public void AddMultiSelectField(string tag, string title, List<KeyValuePair<string, bool>> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool hide = false)
        {
            AddSelectField(tag, title, options, isNecessary, valueChanged, true, hide);
        }

        /// <summary>
        /// Only the first option whose flag is true starts selected. Example: A false, B true, C
        /// true gives only B selected, even for a multi-select field.
        /// </summary>
        void AddSelectField(string tag, string title, List<KeyValuePair<string, bool>> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool multipleSelectionEnabled = false, bool hide = false)
        {
            var listOptions = new List<ILorvaraListCheckChildren>();
            if (options != null && options.Count > 0)
            {
                bool checkedElementSet = false;
                for (var i = 0; i < options.Count; i++)
                {
                    var element = new LorvaraListCheckChildrenObject()
                    {
                        Text = options[i].Key,
                        CheckedImage = "checkBig.png",
                        IsSelected = options[i].Value && !checkedElementSet
                    };

                    if (options[i].Value)
                    {
                        checkedElementSet = true;
                    }

                    listOptions.Add(element);
                }
            }

            AddSelectField(tag, title, listOptions, isNecessary, valueChanged, multipleSelectionEnabled, hide);
        }

        public void AddSelectField(string tag, string title, List<ILorvaraListCheckChildren> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool hide = false)
        {
            AddSelectField(tag, title, options, isNecessary, valueChanged, false, hide);
        }

        public void AddMultiSelectField(string tag, string title, List<ILorvaraListCheckChildren> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool hide = false)
        {
            AddSelectField(tag, title, options, isNecessary, valueChanged, true, hide);
        }

        /// <summary>
        /// Hidden takes priority: a hidden multi-select still gets the Hidden cell type and loses
        /// its multi-select type.
        /// </summary>
        void AddSelectField(string tag, string title, List<ILorvaraListCheckChildren> options = null, bool isNecessary = false, Action<string> valueChanged = null, bool multipleSelectionEnabled = false, bool hide = false)
        {
            FormListViewCellType type;
            if (hide)
            {
                type = FormListViewCellType.Hidden;
            }
            else if (multipleSelectionEnabled)
            {
                type = FormListViewCellType.MultiListCheckCell;
            }
            else
            {
                type = FormListViewCellType.ListCheckCell;
            }

            var field = new LorvaraListCheckObject()
            {
                Tag = tag,
                Text = title,
                IsNecessary = isNecessary,
                cellType = type,
                Options = options,
            };

            // Options that start selected give the first Value before valueChanged is attached.
            if (options != null && options.Any(o => o.IsSelected))
            {
                field.Value = ListCheckFormCell.SelectedValue(field);
            }

            if (hide)
            {
                field.IsVisible = false;
            }

            // Fires on later Value changes only, not on the initial value set from preselected
            // options.
            if (valueChanged != null)
            {
                field.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Value")
                    {
                        valueChanged?.Invoke(field.Value);
                    }
                };
            }

            AddToForm(field);

        }

        /// <summary>
        /// A null keyboard becomes Keyboard.Default, so the range row always has a keyboard type.
        /// </summary>
        public void AddRangeField(string tag, string title, string fromLabel, string fromValue, string toLabel, string toValue, bool isNecessary = false, bool hide = false, Keyboard keyboard = null)
        {
            if (keyboard == null)
            {
                keyboard = Keyboard.Default;
            }

            var field = new LorvaraRangeObject()
            {
                Tag = tag,
                Text = title,
                IsNecessary = isNecessary,
                FirstLabelText = fromLabel,
                FirstValue = fromValue,
                SecondLabelText = toLabel,
                SecondValue = toValue,
                KeyboardType = keyboard,
            };

            if (hide)
            {
                field.IsVisible = false;
            }

            AddToForm(field);
        }

        /// <summary>
        /// A null date means no date has been chosen yet.
        /// </summary>
        public void AddDateField(string tag, string title, DateTime? selectedDate = null, bool isNecessary = false, bool hide = false)
        {
            var field = new LorvaraDateObject()
            {
                Tag = tag,
                Text = title,
                SelectedDate = selectedDate,
                IsNecessary = isNecessary,
            };

            if (hide)
            {
                field.IsVisible = false;
            }

            AddToForm(field);
        }

        /// <summary>
        /// A null time means no time has been chosen yet.
        /// </summary>
        public void AddTimeField(string tag, string title, TimeSpan? selectedTime = null, bool isNecessary = false, bool hide = false)
        {
            var field = new LorvaraTimeObject()
            {
                Tag = tag,
                Text = title,
                SelectedTime = selectedTime,
                IsNecessary = isNecessary,
            };

            if (hide)
            {
                field.IsVisible = false;
            }

            AddToForm(field);
        }

        /// <summary>
        /// The given view becomes the row's content, and the row takes part in validation and value
        /// collection like any other.
        /// </summary>
        public void AddCustomView(string tag, View customView, bool isNecessary = false, bool hide = false)
        {
            var field = new LorvaraCustomViewObject()
            {
                Tag = tag,
                CustomView = customView,
                IsNecessary = isNecessary,
            };

            if (hide)
            {
                field.IsVisible = false;
            }

            AddToForm(field);
        }

        // --------------==============================================--------------------------------


        class FormListView : ListViewWithScrollingOptions
        {
            public FormListView(): this(null)
            {

            }

            /// <summary>
            /// Separators are turned off and taps are routed through MyItemSelected. Without
            /// options, scrolling and bounce are both enabled.
            /// </summary>
            public FormListView(ScrollViewOptions options = null) : base()
            {
                this.SeparatorVisibility = SeparatorVisibility.None;
                this.ItemSelected += MyItemSelected;

                // Each row's template comes from this selector.
                this.ItemTemplate = new FormListViewDataTemplateSelector();

                if (options == null)
                {
                    ScrollViewOptions options2 = new ScrollViewOptions();
                    options2.Bouce = true;
                    options2.Scrollable = true;
                    this.Options = options2;
                }
                else
                {
                    this.Options = options;
                }
            }

            /// <summary>
            /// Unlike the form's own check, this validates every row the list holds, including
            /// hidden and non-necessary ones, and sets no labels. ItemsSource must contain
            /// ILorvaraListViewItem rows.
            /// </summary>
            public bool CheckFields()
            {
                var list = this.ItemsSource;

                return CheckFields((IEnumerable<ILorvaraListViewItem>)list);
            }

            /// <summary>
            /// Same accumulation as the form's own check: flag can only go from true to false.
            /// Nested rows found by reflection are checked whether or not they are visible.
            /// </summary>
            public bool CheckFields(IEnumerable<ILorvaraListViewItem> DataSource, bool flag = true)
            {
                //Iterate 
                foreach (var field in DataSource)
                {
                    if (!field.IsValid)
                    {
                        flag = field.IsValid;
                    }

                    //If the object has properties aside from the two used properties above, check them as well
                    foreach(var info in field.GetType().GetRuntimeProperties())
                    {
                        if(info.GetValue(field) is IEnumerable<ILorvaraListViewItem>)
                        {
                            flag = CheckFields((IEnumerable<ILorvaraListViewItem>)info.GetValue(field), flag);
                        }
                        else if (info.GetValue(field) is ILorvaraListViewItem)
                        {
                            var list = new List<ILorvaraListViewItem>();
                            list.Add((ILorvaraListViewItem)info.GetValue(field));

                            flag = CheckFields(list, flag);
                        }
                    }
                }

                return flag;
            }

            public Dictionary<string, string> GetAllValues()
            {
                var list = this.ItemsSource;

                return GetAllValues((IEnumerable<ILorvaraListViewItem>)list);
            }

            /// <summary>
            /// Same walk as the form's GetAllValues, but with no exception handling, so a failing
            /// property read reaches the caller.
            /// </summary>
            public Dictionary<string, string> GetAllValues(IEnumerable<ILorvaraListViewItem> DataSource, Dictionary<string, string> res = null)
            {

                if (res == null)
                    res = new Dictionary<string, string>();

                //Iterate 
                foreach (var field in DataSource)
                {
                    if (field.IsVisible)
                    {
                        if (!string.IsNullOrWhiteSpace(field.Tag))
                        {
                            res[field.Tag] = field.Value;
                        }

                        //If the item has properties aside from TAG and VALUE, iterate this method.
                        foreach (var info in field.GetType().GetRuntimeProperties())
                        {
                            if (info.GetValue(field) is IEnumerable<ILorvaraListViewItem>)
                            {
                                res = GetAllValues((IEnumerable<ILorvaraListViewItem>)info.GetValue(field), res);
                            }
                            else if (info.GetValue(field) is ILorvaraListViewItem)
                            {
                                var list = new List<ILorvaraListViewItem>();
                                list.Add((ILorvaraListViewItem)info.GetValue(field));

                                res = GetAllValues(list, res);
                            }
                        }
                    }
                }

                return res;

            }

            /// <summary>
            /// The outer form attaches its handler here in its constructor.
            /// </summary>
            public EventHandler<SelectedItemChangedEventArgs> CellSelected { get; set; }

            /// <summary>
            /// Forwards a tap and then clears the selection, so the same row can be tapped again.
            /// </summary>
            void MyItemSelected(object sender, SelectedItemChangedEventArgs e)
            {
                // Clearing SelectedItem raises ItemSelected again with a null item. This check
                // makes that second call do nothing, so CellSelected is not raised twice.
                if (this.SelectedItem != null)
                {
                    if (CellSelected != null)
                    {
                        CellSelected(sender, e);
                    }

                    //This prevents item from remaining marked as selected and not to be able to 
                    //select the item once and again
                    this.SelectedItem = null;
                }
            }

        }

            

    }
}
