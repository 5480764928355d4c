using System.Collections.Generic;
using System.Threading.Tasks;
using Valsaria.Utils;

namespace Valsaria.UI.Pages
{
    /// <summary>
    /// <para>IPopupHelper</para>
    /// <para>Interface to manage popups. Guarantee only first higher popup is shown.</para>
    /// <para>Following rule is applied in popups management: No 2+ popups of the same type can be shown if they're not Blocking popups.</para>
    /// </summary>
    public interface IPopupHelper
    {
        /// <summary>
        /// Register a popup strong typed in a common list.
        /// </summary>
        /// <param name="popupToRegister">Popup to register.</param>
        void RegisterPopup(IPopup popupToRegister);

        /// <summary>
        /// Removes the high priority popup from common list.
        /// </summary>
        /// <returns>The high priority popup.</returns>
        IPopup RemoveHighPriorityPopup();

        /// <summary>
        /// Gets or sets the registered popups.
        /// </summary>
        /// <value>The registered popups.</value>
        List<IPopup> RegisteredPopups { get; set; }

        /// <summary>
        /// Shows a popup.
        /// Guarantees only one instance is shown at the same moment.
        /// </summary>
        /// <returns><c>true</c>, if popup was shown, <c>false</c> otherwise.</returns>
        /// <param name="popupToShow">Popup to show.</param>
        bool ShowPopup(IPopup popupToShow);

        /// <summary>
        /// Show a simple alert using the application Displayer.
        /// Wait area displayer for showing.
        /// Slow mode for debug purposes.
        /// </summary>
        Task AppDisplayAlert(string title, string message, string cancel, AlertKind alertKind = AlertKind.Undefined);
    }
}
