/*
 * A master-detail controller that combines the obsolete INavigationController with IPopupManager,
 * adds Master, Detail and IsPresented, and keeps two obsolete root-page operations.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
	public interface IControllerPage: INavigationController, IPopupManager
    {

        Page Master { get; set; }

        Page Detail { get; set; }

		[Obsolete]
        void ReturnToRootPage();

		[Obsolete]
        void PushNewRootPage(Page page, bool overwriteRootPage);

        bool IsPresented { get; set; }
    }
}
