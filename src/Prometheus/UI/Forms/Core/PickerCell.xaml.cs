/*
 * List cell that paints its CellView background from the bound XFSelectableListItem's Color and
 * repaints it whenever that item's SelectionChanged delegate fires.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.UI.Forms.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickerCell : ViewCellSelectionStyleNone
	{
		private XFSelectableListItem boundItem;

		public PickerCell()
		{
			InitializeComponent();

			BindingContextChanged += (sender, e) =>
			{
				// Detaching the previous item keeps a reused cell from repainting for a row it no
				// longer shows.
				if (boundItem != null)
				{
					boundItem.SelectionChanged = null;
					boundItem = null;
				}

				// View bind with XFSelectableListItem.
				if (BindingContext != null && BindingContext is XFSelectableListItem)
				{
					var item = (XFSelectableListItem)BindingContext;
					boundItem = item;
					// Clear event handler before setting it to avoid duplicate calls
					((XFSelectableListItem)BindingContext).SelectionChanged = null;

					((XFSelectableListItem)BindingContext).SelectionChanged += (s, ev) =>
					{
						CellView.BackgroundColor = item.Color;
					};

					// Paints at once, because the item's Color may already be set before any
					// change fires.
					CellView.BackgroundColor = ((XFSelectableListItem)BindingContext).Color;
				}
			};
		}
	}
}
