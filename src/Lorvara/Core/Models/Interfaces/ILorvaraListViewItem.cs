/*
 * Base of every form list item: text, string value, tag and placeholder, plus flags for skipping,
 * validity, required state, labels, visibility and enablement, all with change notifications.
 */
using System;
using System.ComponentModel;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraListViewItem : INotifyPropertyChanged
    {
        String Text { get; set; }

		/// <summary>
		/// This is read-only here, so the cell kind is up to each implementation.
		/// </summary>
		FormListViewCellType cellType { get; }

        String Value { get; set; }

        Boolean SkipValue { get; set; }

        String Tag { get; set; }

		Boolean IsValid { get; }

        Boolean IsNecessary { get; set; }

        Boolean ShowRightArrow { get; }

        Boolean ShowNecessaryLabel { get; set; }

        Boolean ShowNecessaryLabelAndroid { get; }

        String NecessaryLabel { get; set; }

        Boolean IsEnabled { get; set; }

        Boolean IsVisible { get; set; }

        String PlaceHolder { get; set; }
    }
}
