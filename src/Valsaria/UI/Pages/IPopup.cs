using System;
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
    /// <summary>
    /// <para>IPopup</para>
    /// <para>Define Valsaria library popup attributes and methods.</para>
    /// <para>To implement a new popup just extend one of the base popup's type. (e.g. Valsaria.UI.Pages.PopupPage)<para/>
    /// </summary>
    public interface IPopup
    {
        /// <summary>
        /// Gets the popup's priority.
        /// High priority popup is shown as first.
        /// </summary>
        /// <value>The priority.</value>
        int Priority { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this popup is blocking.
        /// Blocking popups aren't dismissed when application use the routines to clear them (e.g. clearMegaphoneLists).
        /// Only the popup itself invocates the OnDismiss action.
        /// </summary>
        /// <value><c>true</c> if this popup is blocking; otherwise, <c>false</c>.</value>
        bool isBlocking { get; set; }

        /// <summary>
        /// Gets the content view.
        /// </summary>
        /// <value>The content.</value>
        View Content { get; }

        /// <summary>
        /// Occurs when popup is dismissed.
        /// This is the method where should be invocated any flow to restore the application flow is popup is dimissed.
        /// Explain/Example: Change this action to resume from target page to previous page. (A)[Default Start Page] -> (B)[Popup] -> (C)[Restore (A)]
        /// </summary>
        EventHandler OnDismiss { get; set; }

        /// <summary>
        /// This is an identifier the popup.
        /// Generated runtime to check instance in the same object (e.g. avoiding multiple shows of the same popup).
        /// </summary>
        String UUID { get; set; }

        /// <summary>
        /// When true this flag allow you to show this popup despite of the 'No popups twice' restriction
        /// Use this flag only if you know what you're doing 
        /// </summary>
        bool SkipPopUpShowingRestrictions { get; set; }
    }
}
