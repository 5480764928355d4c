using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
	/// <summary>
	/// INavigationController Interface
	/// </summary>
	[Obsolete]
	public interface INavigationController : IPage
	{
		/// <summary>
		/// Used for navigation
		/// </summary>
		Color BarTextColor { get; set; }
		/// <summary>
		/// Used for navigation
		/// </summary>
		Color BarBackgroundColor { get; set; }

		/// <summary>
		/// Pushs the new page in the navigation stack
		/// </summary>
		/// <returns>The awaitable task</returns>
		/// <param name="page">Page to push.</param>
		Task PushNewPage(Page page);

		/// <summary>
		/// Pops the actual view if is possible, returning the previous one
		/// </summary>
		/// <param name="animated">If set to <c>true</c> animate transition.</param>
		Task PopBack(bool animated = true);

		/// <summary>
		/// Pushs the modal page over the main page
		/// </summary>
		/// <param name="page">Page to push.</param>
		Task OpenModalPage(Page page);

		/// <summary>
		/// Closes the modal page
		/// </summary>
		Task CloseModalPage();

		/// <summary>
		/// Removes the page from nav stack.
		/// </summary>
		/// <param name="page">Page to remove.</param>
		void RemovePageFromNavStack(Page page);
	}
}
