using System.Threading.Tasks;
namespace Valsaria.UI.Pages
{
    /// <summary>
    /// IPopupManager
    /// Interface to manage popups.
    /// Share isShowingPopup value associated with a page.
    /// </summary>
    public interface IPopupManager
    {
        /// <summary>
        /// Shows the popup.
        /// </summary>
        /// <returns>Void Task</returns>
        /// <param name="popupToShow">Popup to show.</param>
        Task ShowPopup(IPopup popupToShow);

        /// <summary>
        /// Gets or sets a value indicating if this page's popups controller is showing a popup.
        /// </summary>
        /// <value><c>true</c> if is showing popup; otherwise, <c>false</c>.</value>
        bool isShowingPopup { get; set; }
    }
}
