/*
 * Wraps two circle buttons defined in XAML and exposes their text and click events directly. Both
 * buttons are coloured from one shared palette.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class DoubleCircleButtonsView : RelativeLayout
	{
		public string FirstButtonText { 
			get => FirstButtonView.Text;
			set => FirstButtonView.Text = value;
		}

		/// <summary>
		/// Handlers are attached straight to the inner button, so the sender they receive is that
		/// button, not this view.
		/// </summary>
		public event System.EventHandler FirstButtonClicked
		{
			add
			{
				this.FirstButtonView.Clicked += value;
			}
			remove
			{
				this.FirstButtonView.Clicked -= value;
			}

		}


		public string SecondButtonText { 
			get => SecondButtonView.Text;
			set => SecondButtonView.Text = value;
		}

		public event System.EventHandler SecondButtonClicked
		{
			add
			{
				this.SecondButtonView.Clicked += value;
			}
			remove
			{
				this.SecondButtonView.Clicked -= value;
			}

		}

        private IList<Color> _mainColors;
        public IList<Color> MainColors 
		{ 
			get => _mainColors;
			set
			{
				_mainColors = value;
				FirstButtonView.MainColor = value[0];
                // The modulo uses the second colour when there is one and reuses the first for a
                // one-colour list: Count 1 gives index 0, Count 4 gives index 1. An empty list
                // throws at value[0].
                SecondButtonView.MainColor = value[(1 % value.Count)];
			}
		}

		public DoubleCircleButtonsView()
		{
			InitializeComponent();
		}
	}
}
