/*
 * Static helpers that build a themed page or popup. Each helper creates a new instance of the
 * given view type with its parameterless constructor. It then returns what that instance's themed
 * getter produces from the passed arguments. The two-parameter GetThemedPopup only forwards to
 * GetThemedPopupForResult, so both return the same typed popup. The class is marked Obsolete, so
 * every use raises a compiler warning.
 */
using System;

using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Valsaria.UI.Themes
{
    [Obsolete]
    public static class Instantiator
	{
        public delegate Page InstanceNewPage();

        /// <summary>
        /// A new TView is created for each call and is not kept.
        /// </summary>
        public static Page GetThemedPage<TView>(params object[] args) where TView : IThemedPage, new()
        {
            return new TView().GetThemedPage(args);
        }

        /// <summary>
        /// Used to get a themed Popup for a view
        /// Example:
        /// PopupMessage pageInstance = Valsaria.UI.Themes.Instantiator.GetThemedPopup<PopupMessage>("HelloWorld") as PopupMessage;
        /// </summary>
        public static IPopup GetThemedPopup<TView>(params object[] args) where TView : IThemedPopup, new()
		{
			return new TView().GetThemedPopup(args);
        }

		public static IPopupForResult<TResult> GetThemedPopup<TView, TResult>(params object[] args) where TView : IThemedPopupForResult<TResult>, new()
		{

			return GetThemedPopupForResult<TView,TResult>(args);
		}

		public static IPopupForResult<TResult> GetThemedPopupForResult<TView, TResult>(params object[] args) where TView : IThemedPopupForResult<TResult>, new()
		{
			return new TView().GetThemedPopup(args);
		}

	}
}
