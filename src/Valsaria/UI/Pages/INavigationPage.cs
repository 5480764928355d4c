using System.Threading.Tasks;

namespace Valsaria.UI.Pages
{
    /// <summary>
    /// INavigationPage Interface
    /// </summary>
    public interface INavigationPage
    {
        /// <summary>
        /// Displays the alert with the specified cancel button
        /// </summary>
        /// <returns>AwaitableTask</returns>
        /// <param name="title">Title of the alert.</param>
        /// <param name="message">Message of the alert.</param>
        /// <param name="cancel">Cancel button text</param>
        Task ShowAlert(string title, string message, string cancel);

        /// <summary>
        /// Displays the alert with the specified cancel and accept buttons
        /// </summary>
        /// <returns>AwaitableTask</returns>
        /// <param name="title">Title of the alert.</param>
        /// <param name="message">Message of the alert.</param>
        /// <param name="accept">Accept button text</param>
        /// <param name="cancel">Cancel button text</param>
        Task<bool> ShowAlertForResult(string title, string message, string accept, string cancel);

        /// <summary>
        /// Shows an action sheet with the given listItems.
        /// It is possibile to subscribe ItemSelected event to handle
        /// the user selection
        /// </summary>
        /// <param name="title">The action sheet's title</param>
        /// <param name="cancelButton">The text for the cancel button</param>
        /// <param name="otherButtons">An array of the text for the other non special buttons in the action sheet</param>
        Task<string> ShowActionSheet(string title, string cancelButton, params string[] otherButtons);

        /// <summary>
        /// Shows an action sheet with the given listItems.
        /// It is possibile to subscribe ItemSelected event to handle
        /// the user selection
        /// </summary>
        /// <param name="title">The action sheet's title</param>
        /// <param name="cancelButton">The text for the cancel button</param>
        /// <param name="dangerButton">The text for the danger button</param>
        /// <param name="otherButtons">An array of the text for the other non special buttons in the action sheet</param>
        Task<string> ShowDangerActionSheet(string title, string cancelButton, string dangerButton, params string[] otherButtons);

        /// <summary>
        /// Pushs the new page.
        /// </summary>
        /// <returns>The new page.</returns>
        /// <param name="pageToPush">The page to push.</param>
        /// <param name="animated">If set to <c>true</c> animate transition.</param>
        Task PushNewPage(Xamarin.Forms.Page pageToPush, bool animated = true);

        /// <summary>
        /// Pops the back.
        /// </summary>
        /// <returns>The back.</returns>
        /// <param name="animated">If set to <c>true</c> animate transition.</param>
        Task<Xamarin.Forms.Page> PopBack(bool animated = true);

        /// <summary>
        /// Opens the modal page.
        /// </summary>
        /// <returns>The modal page.</returns>
        /// <param name="modalPageToOpen">PageToOpen as modal Page.</param>
        /// <param name="animated">If set to <c>true</c> animate transition.</param>
        Task OpenModalPage(Xamarin.Forms.Page modalPageToOpen, bool animated = true);

        /// <summary>
        /// Closes the modal page.
        /// </summary>
        /// <returns>The modal page.</returns>
        /// <param name="animated">If set to <c>true</c> animate transition.</param>
        Task<Xamarin.Forms.Page> CloseModalPage(bool animated = true);

        /// <summary>
        /// Close and clear all previous pages returning at the root page
        /// </summary>
        Task ReturnToMainPage(bool animated = true);
    }
}
