/*
 * Wraps one circle button from XAML and exposes its text, click event and main colour.
 */
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class SingleCircleButtonView : RelativeLayout
	{

		public string ButtonText { 
			get => ButtonView.Text;
			set => ButtonView.Text = value;
		}

        public event System.EventHandler ButtonClicked
        {
            add
            {
                this.ButtonView.Clicked += value;
            }
            remove
            {
                this.ButtonView.Clicked -= value;
            }

        }

        /// <summary>
        /// The getter returns this cached value, so a colour set directly on ButtonView elsewhere
        /// is not reflected here.
        /// </summary>
        private Color _mainColor;
        public Color MainColor
        {
            get => _mainColor;
            set
            {
                _mainColor = value;
                ButtonView.MainColor = value;
            }
        }

		public SingleCircleButtonView()
		{
			InitializeComponent();
		}
	}
}
