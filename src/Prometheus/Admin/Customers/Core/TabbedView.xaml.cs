/*
 * A custom tab control with a horizontally scrolling row of title buttons above one content area.
 * Each Tab supplies a title, a content layout and optional TabSelected and TabUnselected
 * callbacks. Nothing is built until OnAppearing is invoked; BuildView then creates one IndexButton
 * per tab and shows the starting tab. Setting Index, from code or from a title click, runs
 * IndexChanged. IndexChanged recolors the titles, shows the marker under the selected title and
 * cross-fades from the old content to the new. It then scrolls the title row to center the
 * selected title and raises TabChanged and the new tab's TabSelected. While a transition runs,
 * clicks and further transitions are ignored.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus;
using Prometheus.Resources;
using Valsaria.UI.Widgets;
using Prometheus.Core.Entities;
using Tab = Prometheus.Core.Entities.Tab;


namespace Prometheus.Admin.Customers.Core
{
    /// <summary>
    /// Tabbed view.
    /// Pagina con piu viste condivisibili/apribili attraverso tutte.
    /// </summary>
    /// <param name="tabs">Una lista di oggetti di tipo Tab dove sono definite le pagine e l'interfaccia grafica delle tab.</param>
	public partial class TabbedView : ContentView
    {
        /// <summary>
        /// Set to true when IndexChanged starts and cleared when the fade-in finishes. While it is
        /// true, title clicks are ignored and IndexChanged does nothing.
        /// </summary>
        private bool _animating = false;

        public System.EventHandler OnAppearing { get; set; }
        public EventHandler TabChanged { get; set; }
        bool _loaded { get; set; } = false;
        int _index { get; set; }
        /// <summary>
        /// A value of -1 means no tab was shown before. The first IndexChanged then places the
        /// content directly, with no fade-out and no TabUnselected call.
        /// </summary>
        int _oldIndex { get; set; } = -1;
        string _buttonFontFamily { get; set; }
        /// <summary>
        /// Setting this font updates any title buttons that already exist. Buttons created later
        /// read it in BuildView.
        /// </summary>
        public String ButtonFontFamily
        {
            get { return _buttonFontFamily; }
            set
            {
                _buttonFontFamily = value;
                ChangeButtonFont();
            }
        }
        public Color DefaultTabTitleColor { get; set; } = Color.Gray;
        public Color SelectedTabTitleColor { get; set; } = Color.White;
        public Color TabViewBackGoundColor { get; set; } = Color.White;
        List<IndexButton> buttonTabList { get; set; } = new List<IndexButton>();
        List<View> viewTabList { get; set; } = new List<View>();
        private List<Tab> Tabs { get; set; } = new List<Tab>();


        /// <summary>
        /// An out-of-range value leaves the index unchanged but still overwrites _oldIndex. For
        /// example, with 3 tabs showing tab 1, setting 5 makes _oldIndex 1 and nothing else
        /// happens. Before BuildView there are no buttons, so only the stored index changes and
        /// BuildView uses it.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                _oldIndex = _index;
                if (value >= 0 && value < Tabs.Count)
                {
                    _index = value;
                }

                if (_oldIndex != _index && buttonTabList.Count > 0)
                {
                    IndexChanged();
                }
            }
        }


        public TabbedView(List<Tab> tabs, int index = 0)
        {
            InitializeComponent();
            Tabs = tabs;
            // Unlike the Index setter, the constructor does not range-check index.
            _index = index;
            // The background color is read only once, here, with its default value.
            tabContentView.BackgroundColor = TabViewBackGoundColor;
            OnAppearing += (object sender, EventArgs e) =>
            {
                if (!_loaded)
                {
                    BuildView();
                }
            };
        }

        private void BuildView()
        {

            // Resetting the lists and clearing the title row keeps repeated builds from adding
            // duplicate buttons.
            buttonTabList = new List<IndexButton>();
            viewTabList = new List<View>();
            tabContentView.Content = null;
            tabTitlesView.Children.Clear();
            for (int i = 0; i < Tabs.Count; i++)
            {
                IndexButton btn = new IndexButton(i)
                {
                    Text = Tabs[i].Title.ToUpper(),
                    TextColor = DefaultTabTitleColor,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BorderColor = Color.Transparent,
                    FontFamily = ButtonFontFamily,
                };
                btn.Clicked += (sender, e) =>
                {
                    if (!_animating)
                    {
                        // IndexButton passes Clicked handlers on to its inner button, so sender is
                        // the InnerIndexButton, which holds the tab position.
                        Index = ((InnerIndexButton)sender).Index;
                    }
                };
                tabTitlesView.Children.Add(btn);
                buttonTabList.Add(btn);
                Layout tabContent = Tabs[i].TabContent;
                AddGestureRecognizer(tabContent);
                viewTabList.Add(tabContent);
            }
            IndexChanged();
        }

        private void IndexChanged()
        {

            if (!_animating)
            {
                // The scroll target centers the selected title and is clamped to the range from 0
                // to the title width minus the viewport. For example, with a 300 px viewport and a
                // button at X 400 that is 100 px wide, the target is 300; if the title row is 500
                // px wide the maximum is 200, so the target becomes 200.
                double maxPosition = tabTitlesView.Width - ScrView.Width;
                double newposition = buttonTabList[_index].X + buttonTabList[_index].Width / 2 - ScrView.Width / 2;
                // The current scroll position is reapplied on every animation frame, without
                // animation, so the title row holds still during the fade.
                double actualScroll = ScrView.ScrollX;
                if (newposition < 0)
                {
                    newposition = 0.0;
                }
                else if (newposition > maxPosition)
                {
                    newposition = maxPosition;
                }

                _animating = true;


                foreach (IndexButton button in buttonTabList)
                {
                    button.TextColor = DefaultTabTitleColor;
                    button.PadVisible = false;
                }


                buttonTabList[_index].TextColor = SelectedTabTitleColor;
                buttonTabList[_index].PadVisible = true;

                View newContent = viewTabList[_index];

                // BatchCommit is called in the Commit finished callback after the whole animation
                // ends.
                BatchBegin();

                Animation animation = new Animation();

                newContent.Opacity = 0;




                // The first half fades the current content from opacity 1 to 0. When it finishes,
                // it swaps in the new content and calls the old tab's TabUnselected.
                Animation contentAnimationFirst = new Animation(
   (d) =>
   {
       ScrView.ScrollToAsync(actualScroll, 0, false);
       if(tabContentView.Content != null) tabContentView.Content.Opacity = d;

   },
1, 0,
Easing.Linear,
() =>
{
    tabContentView.Content = newContent;
    ScrView.ScrollToAsync(actualScroll, 0, false);
    if (_oldIndex >= 0)
    {
        Tabs[_oldIndex].TabUnselected?.Invoke(this, new EventArgs());
    }

}

);
                // The fade-out is added only when a tab was shown before; otherwise the new
                // content is placed at once.
                if (_oldIndex >= 0)
                {
                    animation.Add(0, 0.5, contentAnimationFirst);
                }
                else
                {
                    tabContentView.Content = newContent;
                }



                // The second half fades whatever content is shown from 0 to 1. newContent was set
                // to opacity 0 earlier, so it fades in. This half clears _animating when it
                // finishes.
                Animation contentAnimationSecond = new Animation(
   (d) =>
   {
       ScrView.ScrollToAsync(actualScroll, 0, false);
       if (tabContentView.Content != null) tabContentView.Content.Opacity = d;
   },
0, 1,
Easing.Linear,
() =>
{
    _animating = false;
    ScrView.ScrollToAsync(actualScroll, 0, false);
}
);

                animation.Add(0.5, 1, contentAnimationSecond);

                // The animation uses 16 ms frames over 300 ms, so each half takes 150 ms.
                // Afterwards the title row scrolls only if it is more than 0.5 px from the target,
                // and then TabChanged and the new tab's TabSelected are raised.
                animation.Commit(this, "indexChangingAnimation", 16, 300, null,
                                  async (d, b) =>
                                      {
                                          if (Math.Abs(newposition - ScrView.ScrollX) > 0.5)
                                          {
                                              await ScrView.ScrollToAsync(newposition, 0, true);
                                          }
                                          BatchCommit();
                                          TabChanged?.Invoke(this, new EventArgs());
                                          Tabs[_index].TabSelected?.Invoke(this, new EventArgs());
                                      }
);

            }

        }


        void AddGestureRecognizer(View view)
        {
        }

        private void ChangeButtonFont()
        {
            if (buttonTabList == null || buttonTabList.Count == 0) return;
            foreach (IndexButton button in buttonTabList)
            {
                button.FontFamily = ButtonFontFamily;
            }
        }
    }


    public partial class IndexButton : StackLayout
    {
        public int Index { get; set; }

        /// <summary>
        /// The tab title button with the arrow marking the selected tab below it.
        /// </summary>
        public IndexButton(int index)
        {
            // The constructor stores the tab position and builds the title button with a small
            // marker image stacked under it.
            Index = index;
            Spacing = 0;
            _button = new InnerIndexButton(index);
            _arrowImage = new Valsaria.UI.Widgets.ColouredImage { Source = "leftArrow.png", Rotation = 90, HeightRequest = 10, WidthRequest = 10, HorizontalOptions = LayoutOptions.Center };
            PadVisible = false;
            Children.Add(_button);
            Children.Add(_arrowImage);
        }

        InnerIndexButton _button { get; set; }

        public Color PadColor
        {
            get
            {
                return _arrowImage.imageColor;
            }
            set
            {
                _arrowImage.imageColor = value;
            }
        }


        Valsaria.UI.Widgets.ColouredImage _arrowImage { get; set; }


        bool _padVisible { get; set; }
        /// <summary>
        /// The marker is hidden through opacity rather than IsVisible, so it keeps its space and
        /// the title row does not shift between tabs.
        /// </summary>
        public bool PadVisible
        {
            get
            {
                return _padVisible;
            }
            set
            {
                _padVisible = value;
                _arrowImage.Opacity = _padVisible ? 1 : 0;
            }
        }

        public Color TextColor
        {
            get
            {
                return _button.TextColor;
            }
            set
            {
                _button.TextColor = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return _button.BorderColor;
            }
            set
            {
                _button.BorderColor = value;
            }
        }

        public string Text
        {
            get
            {
                return _button.Text;
            }
            set
            {
                _button.Text = value;
            }
        }

        /// <summary>
        /// Subscriptions go straight to the inner button, so handlers receive the InnerIndexButton
        /// as sender, not this IndexButton.
        /// </summary>
        public event EventHandler Clicked
        {
            add
            {
                _button.Clicked += value;
            }
            remove
            {
                _button.Clicked -= value;
            }
        }


        string _FontFamily { get; set; }

        public string FontFamily
        {
            get
            {
                return _FontFamily;
            }
            set
            {
                _FontFamily = value;
                // The font is also stored here so that the getter returns it.
                if (_button != null) _button.FontFamily = _FontFamily;
            }
        }
    }

    /// <summary>
    /// A Button that carries its tab position, so click handlers can read it from sender.
    /// </summary>
    public class InnerIndexButton : Xamarin.Forms.Button
    {
        public int Index { get; set; }

        public InnerIndexButton(int index)
        {
            Index = index;
        }

    }
}
