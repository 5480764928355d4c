/*
 * One option of a radio group, showing an icon glyph and a label with the option text. A tap asks
 * the owning RadioButtonView to select this option by its text. IsSelected switches the icon
 * between two glyphs, and IsVisibile shows or hides icon and label together. An optional detail
 * view is appended to ViewContent, and its visibility at construction decides whether icon and
 * label show.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Widgets.Core
{
    public partial class RadioView : ContentView
    {

        public RadioView(string text, RadioButtonView parent) : this(text, parent, null)
        {

        }

        public RadioView(string text, RadioButtonView parent, Xamarin.Forms.View detailView)
        {



            InitializeComponent();

            Value = text;

            label.Text = Value;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => {
                // Value is read at tap time, so changing it later changes which option the parent
                // is asked to select.
                parent.Select(Value);
            };
            GestureRecognizers.Add(tapGestureRecognizer);

            // The same glyph IsSelected uses for false, so a new option shows as unselected.
            radioImage.Text = "\uf10c";

            if (detailView != null)
            {
                // The detail view's visibility is copied once; later changes to it do not update
                // icon or label. Without a detail view, IsVisibile keeps its default false even
                // though icon and label show.
                this.IsVisibile = detailView.IsVisible;
                if (!detailView.IsVisible)
                {


                    radioImage.IsVisible = false;
                    label.IsVisible = false;
                }

                ViewContent.Children.Add(detailView);
            }



        }

        public string Value { get; set; }

        bool _isVisibile { get; set; }
        public bool IsVisibile
        {
            get
            {
                return _isVisibile;
            }
            set
            {
                _isVisibile = value;
                if (_isVisibile)
                {

                    radioImage.IsVisible = true;
                    label.IsVisible = true;
                }
                else
                {
                    radioImage.IsVisible = false;
                    label.IsVisible = false;
                }
            }
        }

        bool _isSelected { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                if (_isSelected)
                    radioImage.Text = "\uf192";
                else
                    radioImage.Text = "\uf10c";
            }

        }
    }
}
