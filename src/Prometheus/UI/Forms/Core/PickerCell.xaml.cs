using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.UI.Forms.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickerCell : ViewCellSelectionStyleNone
	{
		public PickerCell()
		{
			InitializeComponent();

			// Cells are reused for other items, so the handler is moved to whichever item is bound
			// now.
			BindingContextChanged += (sender, e) =>
			{
				// View bind with XFSelectableListItem.
				if (BindingContext != null && BindingContext is XFSelectableListItem)
				{
					// Clear event handler before setting it to avoid duplicate calls
					((XFSelectableListItem)BindingContext).SelectionChanged = null;

					((XFSelectableListItem)BindingContext).SelectionChanged += (s, ev) =>
					{
						CellView.BackgroundColor = ((XFSelectableListItem)BindingContext).Color;
					};

					// Applies the colour at once, because a recycled cell may be bound after the
					// last change was raised.
					CellView.BackgroundColor = ((XFSelectableListItem)BindingContext).Color;
				}
			};
		}
	}
}
