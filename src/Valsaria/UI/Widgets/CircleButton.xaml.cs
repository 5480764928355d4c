/*
 * Round button built around a ColoredImageButton child that this layout creates and owns. Setting
 * ReferenceDimension builds the child and sizes it as a square matching the parent's width or
 * height. It also keeps the child's corner radius at half of that side, so the child draws as a
 * circle. ImageColor, BgColor, Image and Command are bindable properties whose change handlers
 * copy each new value onto the child, and Clicked subscriptions are forwarded to it. Because those
 * handlers and the event accessors use the child, ReferenceDimension has to be assigned before any
 * of them.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using Valsaria.UI.Widgets.Core;

namespace Valsaria.UI.Widgets
{
    public partial class CircleButton : RelativeLayout
    {
        #region ImageColorProperty
        public static readonly BindableProperty ImageColorProperty = BindableProperty.Create("ImageColor", typeof(Color), typeof(CircleButton), Color.Default, BindingMode.TwoWay,  propertyChanged: HandleImgColorChanged);
        public Color ImageColor
        {
            get { return (Color)GetValue(ImageColorProperty); }
            set { SetValue(ImageColorProperty, value); }
        }

        private static void HandleImgColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var aux = (CircleButton)bindable;
            var newImgColor = (Color)newValue;
            aux._buttonView.ImageColor = newImgColor;
        }
        #endregion

        #region BgColorProperty
        public static readonly BindableProperty BgColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(CircleButton), Color.Default, BindingMode.TwoWay, propertyChanged: HandleBgColorChanged);
        public Color BgColor
        {
            get { return (Color)GetValue(BgColorProperty); }
            set { SetValue(BgColorProperty, value); }
        }

        private static void HandleBgColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var aux = (CircleButton)bindable;
            var newBgCol = (Color)newValue;
            aux._buttonView.BackgroundColor = newBgCol;
        }
        #endregion

        #region ImageProperty
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(string), typeof(CircleButton), null, BindingMode.TwoWay, propertyChanged: HandleImagePropertyChanged);
        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private static void HandleImagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var aux = (CircleButton)bindable;
            var newImgSource = (string)newValue;
            // Relies on FileImageSource's implicit conversion from a file name string.
            aux._buttonView.Image = (FileImageSource)newImgSource;
        }
        #endregion

        private Valsaria.UI.Widgets.Core.Dimension _referenceDimension;
        public Valsaria.UI.Widgets.Core.Dimension ReferenceDimension 
        {
            get => _referenceDimension;
            // Each assignment creates a new child and replaces the old one, so values and Clicked
            // handlers given to the earlier child do not carry over. The child starts at radius 19
            // until a size change recomputes it.
            set
            {
                _referenceDimension = value;
                _buttonView = new ColoredImageButton { BorderRadius = 19 };
                // Width and Height here are this layout's own size, read when the child reports a
                // size change. With ReferenceDimension Width and a layout 80 wide, the radius
                // becomes (int)(80 / 2) = 40, and a width of 75 truncates to 37. Changes to the
                // other dimension leave the radius alone.
                _buttonView.PropertyChanged += (sender, args) =>
                {
                    switch (args.PropertyName)
                    {
                        case "Width":
                            if (_referenceDimension == Valsaria.UI.Widgets.Core.Dimension.Width)
                            {
                                _buttonView.BorderRadius = (int)(Width / 2);
                            }
                            break;

                        case "Height":
                            if (_referenceDimension == Valsaria.UI.Widgets.Core.Dimension.Height)
                            {
                                _buttonView.BorderRadius = (int)(Height / 2);
                            }
                            break;
                    }
                };
                // The same constraint is used for both width and height, so the child is a square
                // whose side is the parent's chosen dimension; the x and y constraints are left
                // null.
                Constraint layout;
                switch (value)
                {
                    case Valsaria.UI.Widgets.Core.Dimension.Width:
                        layout = Constraint.RelativeToParent((parent) => parent.Width);
                        break;

                    case Valsaria.UI.Widgets.Core.Dimension.Height:
                        layout = Constraint.RelativeToParent((parent) => parent.Height);
                        break;

                    default:
                        // Other Dimension values throw here, after the field and child have
                        // already been replaced but before the layout's children change.
                        throw new System.NotSupportedException();
                }
                // Clearing first keeps exactly one child in the layout across repeated
                // assignments.
                Children.Clear();
                Children.Add(_buttonView, null, null, layout, layout);
            }
        }

        #region ClickEvent
        /// <summary>
        /// Handlers attach directly to whichever child exists at that moment; the layout itself
        /// never raises this event.
        /// </summary>
        public event EventHandler Clicked
        {
            add
            {
                _buttonView.Clicked += value;
            }
            remove
            {
                _buttonView.Clicked -= value;
            }
        }
        #endregion


        /// <summary>
        /// Created and replaced only by the ReferenceDimension setter; as a public field it can
        /// also be changed from outside.
        /// </summary>
        public ColoredImageButton _buttonView;

        public CircleButton()
        {
            // The constructor does not create the child; that waits for ReferenceDimension.
            InitializeComponent();
        }


        #region CommandProperty
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(CircleButton), null, BindingMode.TwoWay, propertyChanged: HandleCommandChanged);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void HandleCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var aux = (CircleButton)bindable;
            var newCommand = (ICommand)newValue;
            // Only the child holds the command; nothing in this class invokes it.
            aux._buttonView.Command = newCommand;
        }
        #endregion
    }
}
