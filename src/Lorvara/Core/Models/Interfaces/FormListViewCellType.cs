/*
 * Cell kinds that ILorvaraListViewItem.cellType reports, running from SwitchCell (0) through
 * Special, Custom and Hidden (11).
 */
using Valsaria.UI.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Lorvara.Core.Models.Interfaces
{
	public enum FormListViewCellType
	{
		SwitchCell,
		LeftButtonCell,
		TextCell,
		TextAreaCell,
		DatePickerCell,
        TimePickerCell,
        RangeCell,
        ListCheckCell,
        MultiListCheckCell,
		Special,
		Custom,
		Hidden
	}
}
