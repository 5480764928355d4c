// Stand-in of package CarouselView.FormsPlugin (not served here) for the headless host.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum IndicatorsShape { Circle, Square }

    public enum CarouselViewOrientation { Horizontal, Vertical }

    // Headless: holds the items and builds the page of the current Position from ItemTemplate (CurrentView); nothing slides.
    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: Rebuild);
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: Rebuild);
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: Rebuild);
        public static readonly BindableProperty IndicatorsShapeProperty =
            BindableProperty.Create(nameof(IndicatorsShape), typeof(IndicatorsShape), typeof(CarouselViewControl), IndicatorsShape.Circle);
        public static readonly BindableProperty IndicatorsTintColorProperty =
            BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), Color.Silver);
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Gray);
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty IsSwipingEnabledProperty =
            BindableProperty.Create(nameof(IsSwipingEnabled), typeof(bool), typeof(CarouselViewControl), true);
        public static readonly BindableProperty IsAutoplayProperty =
            BindableProperty.Create(nameof(IsAutoplay), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty AutoplayIntervalProperty =
            BindableProperty.Create(nameof(AutoplayInterval), typeof(int), typeof(CarouselViewControl), 5);
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public IndicatorsShape IndicatorsShape { get => (IndicatorsShape)GetValue(IndicatorsShapeProperty); set => SetValue(IndicatorsShapeProperty, value); }
        public Color IndicatorsTintColor { get => (Color)GetValue(IndicatorsTintColorProperty); set => SetValue(IndicatorsTintColorProperty, value); }
        public Color CurrentPageIndicatorTintColor { get => (Color)GetValue(CurrentPageIndicatorTintColorProperty); set => SetValue(CurrentPageIndicatorTintColorProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public bool IsSwipingEnabled { get => (bool)GetValue(IsSwipingEnabledProperty); set => SetValue(IsSwipingEnabledProperty, value); }
        /// <summary>
        /// Stored only, like ShowIndicators and the tint colours: this stub never moves Position on
        /// its own and draws no page indicators, whereas the plugin advances every AutoplayInterval
        /// seconds when this is true and draws the dots when ShowIndicators is true.
        /// </summary>
        public bool IsAutoplay { get => (bool)GetValue(IsAutoplayProperty); set => SetValue(IsAutoplayProperty, value); }
        public int AutoplayInterval { get => (int)GetValue(AutoplayIntervalProperty); set => SetValue(AutoplayIntervalProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public View CurrentView { get; private set; }

        static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            if (carousel.CurrentView != null) carousel.CurrentView.Parent = null;
            carousel.CurrentView = null;
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            var template = carousel.ItemTemplate;
            if (items != null && template != null && carousel.Position >= 0 && carousel.Position < items.Count)
            {
                var item = items[carousel.Position];
                var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, carousel) : template).CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view != null)
                {
                    view.BindingContext = item;
                    view.Parent = carousel;
                    carousel.CurrentView = view;
                }
            }
            carousel.OnPropertyChanged(nameof(CurrentView));
        }
    }
}
