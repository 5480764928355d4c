/*
 * Wraps a BorderedButton in a RelativeLayout and passes text, image, font, colour, command and
 * click handlers through to it. The constructor adds a button stretched to the layout's width and
 * height, with no rounding. Setting ReferenceDimension removes that button and adds a new square
 * one, sized from one parent dimension, whose corner radius follows half that dimension so it
 * stays round. Only _mainColor and _image are kept here. Neither is reapplied to a replacement
 * button, so earlier values stay on the discarded one.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Valsaria.UI.Widgets.Core.Dimension;

namespace Valsaria.UI.Widgets
{
    public partial class CircleBorderedButton : RelativeLayout
    {
        /// <summary>
        /// Created by the constructor to fill this layout; the ReferenceDimension setter replaces it
        /// with a square, round one. Image, Text, FontFamily, FontSize, MainColor and Clicked all
        /// use it.
        /// </summary>
        private BorderedButton _buttonView;

        /// <summary>
        /// Kept so the getter returns the assigned colour instead of reading it back from the inner
        /// button.
        /// </summary>
        private Color _mainColor;
        private Core.Dimension _referenceDimension;





        /// <summary>
        /// Holds the file name as given; the getter returns this string, not the button's image
        /// source.
        /// </summary>
        string _image { get; set; }

        public string Image
        {
            set
            {
                _image = value;
                // The string converts implicitly to a FileImageSource naming that file.
                _buttonView.Image = (FileImageSource)_image;
            }
            get
            {
                return _image;
            }
        }

        public string Text
        {
            get
            {
                return _buttonView.Text;
            }
            set
            {
                // The value must not be null; "ok" becomes "OK", and the getter returns the
                // upper-case form.
                _buttonView.Text = value.ToUpper();
            }
        }

        public Color MainColor
        {
            get
            {
                return _mainColor;
            }
            set
            {
                _mainColor = value;
                // The wrapper goes transparent so that only the inner button shows the colour.
                BackgroundColor = Color.Transparent;
                _buttonView.MainColor = value;
            }
        }

        public string FontFamily
        {
            get
            {
                return _buttonView.FontFamily;
            }
            set
            {
                _buttonView.FontFamily = value;
            }
        }

        public double FontSize
        {
            get
            {
                return _buttonView.FontSize;
            }
            set
            {
                _buttonView.FontSize = value;
            }
        }


        /// <summary>
        /// Binds two-way by default. Each change of value is handed to the inner button by the
        /// callback below; null clears the button's command.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(CircleBorderedButton),
            defaultValue: default,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: HandleCurrentDataSourceChanged);


        /// <summary>
        /// There is no getter, so the current command can only be read with
        /// GetValue(CommandProperty).
        /// </summary>
        public ICommand Command
        {
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Hands the command to the inner button.
        /// </summary>
        static void HandleCurrentDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var validationView = (CircleBorderedButton)bindable;
            var value = (ICommand)newValue;
            validationView._buttonView.Command = value;
        }


        /// <summary>
        /// Setting this replaces the inner button with a new one; set it before the other
        /// properties.
        /// </summary>
        public Core.Dimension ReferenceDimension
        {
            get
            {
                return _referenceDimension;
            }
            set
            {
                _referenceDimension = value;

                Children.Remove(_buttonView);
                _buttonView = new BorderedButton();

                

                // Fires on the inner button's property changes but reads this layout's Width or
                // Height. For example, a layout 80 wide with ReferenceDimension Width gives radius
                // (int)(80 / 2) = 40; 81 wide also gives 40.
                _buttonView.PropertyChanged += (sender, args) =>
                {
                    switch (args.PropertyName)
                    {
                        case "Width":
                            if (_referenceDimension == Core.Dimension.Width)
                                _buttonView.CornerRadius = (int)(Width / 2d);
                            break;

                        case "Height":
                            if (_referenceDimension == Core.Dimension.Height)
                                _buttonView.CornerRadius = (int)(Height / 2d);
                            break;
                    }
                };

                // The same constraint is used for width and height, so the button is square, with
                // its side taken from the chosen parent dimension. It sits at the origin because x
                // and y are null.
                Constraint constraint;
                switch (value)
                {
                    case Core.Dimension.Width:
                        constraint = Constraint.RelativeToParent(parent => parent.Width);
                        break;
                    case Core.Dimension.Height:
                        constraint = Constraint.RelativeToParent(parent => parent.Height);
                        break;
                    // Any other value throws after the field is updated and the old button is
                    // removed, leaving the layout with no button.
                    default:
                        throw new NotSupportedException();
                }

                Children.Add(_buttonView, 
                             null, 
                             null, 
                             constraint, 
                             constraint);
            }
        }

        /// <summary>
        /// Handlers stay with the inner button that exists when subscribing.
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

        public CircleBorderedButton()
        {
            InitializeComponent();

            // This first button fills the layout and has no corner-radius handler; rounding starts
            // only once ReferenceDimension is set.
            _buttonView = new BorderedButton();
            Children.Add(_buttonView,
                         null,
                         null,
                         Constraint.RelativeToParent(parent => parent.Width),
                         Constraint.RelativeToParent(parent => parent.Height));
        }
    }
}
