using System.Threading.Tasks;
namespace Valsaria.UI.Pages
{
	/// <summary>
	/// IPage Interface
	/// </summary>
	[System.Obsolete]
	public interface IPage
	{
		/// <summary>
		/// Displays the alert with the specified cancel button
		/// </summary>
		/// <returns>AwaitableTask</returns>
		/// <param name="title">Title of the alert.</param>
		/// <param name="message">Message of the alert.</param>
		/// <param name="cancel">Cancel button text</param>
		Task DisplayAlert(string title, string message, string cancel);

		/// <summary>
		/// Displays the alert with the specified cancel and accept buttons
		/// </summary>
		/// <returns>AwaitableTask</returns>
		/// <param name="title">Title of the alert.</param>
		/// <param name="message">Message of the alert.</param>
		/// <param name="accept">Accept button text</param>
		/// <param name="cancel">Cancel button text</param>
		Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

		/// <summary>
		/// Shows an action sheet with the given listItems.
		/// It is possibile to subscribe ItemSelected event to handle
		/// the user selection
		/// </summary>
		/// <param name="title">The action sheet's title</param>
		/// <param name="cancel">The text for the cancel button</param>
		/// <param name="destruction">The text for the danger button</param>
		/// <param name="buttons">An array of the text for the other non special buttons in the action sheet</param>
		Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
	}
}
