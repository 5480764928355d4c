using Valsaria.UI.Pages;

namespace Valsaria.UI.Themes
{
    /// <summary>
    /// IThemedIPopup to be used with PopupHelper.ShowPopup.
    /// Just for internal usage. Do not implement.
    /// Allow transparent instance popup themes.
    /// </summary>
    public interface IThemedPopup
    {
        /// <summary>
        /// Arguments are untyped, so each theme must agree with its callers on their order.
        /// </summary>
        IPopup GetThemedPopup(params object[] args);
    }
}
