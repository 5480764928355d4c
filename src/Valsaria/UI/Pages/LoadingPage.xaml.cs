using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages.Core;
using Valsaria.UI.Pages.ViewModels;
using Valsaria.Utils;

namespace Valsaria.UI.Pages
{
	public class OnPopupResultEventArgs<TReturn> : EventArgs
	{
		public TReturn Result { get; set; }
	}

	public partial class LoadingPage : ContentPage, IPopupManager, ILoadingPage
	{
		public LoadingPageDelegate Delegate
		{
			get; set;
		}

		#region Fields

		public bool LoginRequired;

		#endregion

		/// <summary>
		/// Setting the title also sets it on the delegate's parent page when that is a different
		/// page.
		/// </summary>
		public new string Title
		{
			get
			{
				return base.Title;
			}
			set
			{
				if (Delegate != null && Delegate.ParentPage != null && Delegate.ParentPage != this)
				{
					Delegate.ParentPage.Title = value;
				}

				base.Title = value;
			}
		}

		bool _isLoading;

		public bool IsLoading
		{
			get {
				// When the application implements ILoadingPage the loading state lives there and
				// this page's own overlay is not touched.
				if (Application.Current is ILoadingPage)
				{
					return ((ILoadingPage)Application.Current).IsLoading;

				}
				else
				{
					return this._isLoading;
				}
			}
			set {
				if (Application.Current is ILoadingPage)
				{
					((ILoadingPage)Application.Current).IsLoading = value;

				}
				else
				{
					this._isLoading = value;
					LoadingView.IsVisible = value;
				}
			}
		}

		public bool IsSilentlyLoading
		{
			get
			{
				return PartialLoadingView.IsVisible;
			}
			set
			{
				PartialLoadingView.IsVisible = value;
			}
		}

		#region EventsProperties

		/// <summary>
		/// Notifies the delegate after the base handling on appear and disappear.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing ();

			//invoco il delegate di appear
			if (Delegate != null)
			{
				Delegate.DidAppear();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();

			//invoco il delegate di disappear
			if (Delegate != null)
			{
				Delegate.DidDisappear();
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			//update la pagina impostata come pagina pricipale
			if (Delegate != null && Delegate.Page != null && Delegate.Page != this)
			{
				// Forwards the new size to the delegate's main page when that is a different page.
				Delegate.Page.OnSizeAllocated(width, height);
			}

			// Stores the size only when it changes by more than 0.01 in either axis.
			if (Math.Abs(this.width - width) > 0.01 || Math.Abs(this.height - height) > 0.01)
			{
				this.width = width;
				this.height = height;
			}
		}

		public EventHandler DidAppear
		{
			get;
			set;
		}

		public EventHandler DidDisappear
		{
			get;
			set;
		}
		public EventHandler ScreenSizeChanged
		{
			get;
			set;
		}

		#endregion

		#region IMVC

		/// <summary>
		/// Gets or sets the inner content.
		/// </summary>
		/// <value>The inner content.</value>
		public View InnerContent
		{
			get { return this.InnerContentView.Content; }
			set { this.InnerContentView.Content = value; }
		}

		/// <summary>
		/// Gets or sets the header content view.
		/// </summary>
		/// <value>The header content view.</value>
		public ContentView HeaderContentView
		{
			get { return this.HeaderContentV; }
			set { this.HeaderContentV = value; }
		}

		public View HeaderContent
		{
			get { return this.HeaderContentV.Content; }
			set { this.HeaderContentV.Content = value; }
		}
		#endregion

		#region Constructors

		/// <summary>
		/// content pages to be used with IMVC pattern
		/// </summary>
		public LoadingPage ()
		{
			// richiamo il costruttore			
			InitializeComponent ();

			this.Delegate = new LoadingPageDelegate (this);

			//keep the loader in sync with the loading state of the view model
			this.BindingContextChanged += (sender, e) =>
			{
				if (BindingContext != null && BindingContext is BaseViewModel)
				{
					((BaseViewModel)BindingContext).PropertyChanged += (s, ev) =>
					{
						if (ev.PropertyName == "IsLoading")
						{
							// Only a raised "IsLoading" notification drives the overlay.
							IsLoading = ((BaseViewModel)BindingContext).IsLoading;
						}
					};
				}
			};
		}

		#endregion

		#region ShowPopup

		public bool isShowingPopup
		{
			get; set;
		}

		IPopup _savedPopupToReturn;

		IPopup _savedPopupToReturn2;

		IList<IPopup> _registeredPopups;

		public bool CanShowPopup = true;

		public static object locker = new object();
		IPopup _currentShowedPopup;

		public Task ShowPopup(IPopup popupToShow)
		{
			// Returns a completed Task and shows nothing when popups are blocked.
			if (!CanShowPopup && !popupToShow.SkipPopUpShowingRestrictions)
			{
				return Task.FromResult(0);
			}

			// a few comments about following code:
			// we are extracting the Content element because that view is already tied to this.Content view, resulting in an InvalidOperationException
			// so we make an other view container, holding as Content the content of the view and then making a PopupPage container from that view
			// in this way we preserve the layout
			isShowingPopup = true;
			_currentShowedPopup = popupToShow;
			ContentView c = new ContentView();
			// The popup content is moved into a new ContentView, because a view already parented
			// elsewhere throws InvalidOperationException when placed in the popup page.
			c.Content = popupToShow.Content;
			var ppPage = new MyPopupPage(c);
			// Dismissing the popup removes this popup page and ends isShowingPopup; the handler is
			// appended so any earlier OnDismiss handlers still run.
			popupToShow.OnDismiss += (sender, args) => { isShowingPopup = false; PopupNavigation.RemovePageAsync(ppPage); };
			return PopupNavigation.PushAsync(ppPage);
		}
		#endregion ShowPopup

		//this is an overridden version of DisplayAlert method to be used anytime I want to display an alert from whatever page
		public Task DisplayAlert(string title, string message, string cancel)
		{
			try
			{
				// Routes the alert through the application when it implements IPopupHelper,
				// otherwise through the main page.
				if (Application.Current is IPopupHelper)
				{
					return ((IPopupHelper)Application.Current).AppDisplayAlert(title, message, cancel, AlertKind.Undefined);
				}
				else
				{
					return Application.Current.MainPage.DisplayAlert(title, message, cancel);
				}
			}
			catch
			{
				// If the application route throws, the alert is shown through the main page
				// instead.
				return Application.Current.MainPage.DisplayAlert(title, message, cancel);
			} 
		}

		public double width = 0;

		public double height = 0;
	}
}
