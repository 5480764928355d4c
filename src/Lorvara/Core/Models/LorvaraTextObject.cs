using System;
using Xamarin.Forms;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Models
{
    /// <summary>
    /// Single line text field. ValidateText, when set, rewrites each new text before it becomes
    /// the Value.
    /// </summary>
    public class LorvaraTextObject : LorvaraObject, ILorvaraTextFieldItem
    {
        public override FormListViewCellType cellType => FormListViewCellType.TextCell;

        public bool IsPassword { get; set; }

        public Keyboard KeyboardType { get; set; } = Keyboard.Default;

        public Func<string, string> ValidateText { get; set; }

        public bool HasFocus { get; set; }
    }

    /// <summary>
    /// Multi line text field, shown in an editor.
    /// </summary>
    public class LorvaraTextAreaObject : LorvaraTextObject
    {
        public override FormListViewCellType cellType => FormListViewCellType.TextAreaCell;
    }
}
