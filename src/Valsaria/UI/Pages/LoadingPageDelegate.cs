/*
 * Forwards appearance, disappearance, screen-size and popup calls to a LoadingPage's events and to
 * its ShowPopup method.
 */
using System;
using System.Threading.Tasks;

namespace Valsaria.UI.Pages
{
	public class LoadingPageDelegate
	{
		public LoadingPage Page { get; set; }
		public LoadingPage ParentPage { get; set; }

		public delegate Task ShowPopupDelegate(IPopup popupToShow = null);
		public ShowPopupDelegate ShowPopup;

		public delegate void DidAppearDelegate();
		public DidAppearDelegate DidAppear;

		public delegate void DidDisappearDelegate();
		public DidDisappearDelegate DidDisappear;

		public delegate void ScreenSizeDelegate();
		public ScreenSizeDelegate ScreenSizeChanged;

		public LoadingPageDelegate(LoadingPage page)
		{
			Page = page;
			ParentPage = page;

			// Each lambda reads Page when it is invoked, so assigning a different Page later
			// redirects the calls. Handlers added later with += run after these forwarders.
			DidAppear += () => Page.DidAppear?.Invoke(Page, new EventArgs());
			DidDisappear += () => Page.DidDisappear?.Invoke(Page, new EventArgs());
			ScreenSizeChanged += () => Page.ScreenSizeChanged?.Invoke(Page, new EventArgs());
			ShowPopup += (IPopup popupToShow) => Page.ShowPopup(popupToShow);
		}
	}
}
