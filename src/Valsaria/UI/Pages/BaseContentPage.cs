/*
 * Wraps the loading page's content area in a transparent scroll view, so that assigned content
 * scrolls, and passes on its scroll events with an extra one when the bottom is reached.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Pages
{
	public class BaseContentPage: LoadingPage
	{
		readonly ScrollView _mainScrollView;

		public System.EventHandler<ScrolledEventArgs> ScrollViewDidScroll { get; set; }
		public System.EventHandler<ScrolledEventArgs> ScrollViewDidScrollToBottom { get; set; }

		public bool InterceptTouchEvent
		{
			get { return !_mainScrollView.InputTransparent; }
			set { _mainScrollView.InputTransparent = !value; }
		}

		/// <summary>
		/// Hides the base InnerContent, so content assigned here goes inside the scroll view that
		/// the constructor placed in the base slot.
		/// </summary>
		public new View InnerContent
		{
			get{ return _mainScrollView.Content; }
			set {
				_mainScrollView.Content = value;
			}
		}

		public BaseContentPage () : base()
		{
			_mainScrollView = new ScrollView () {
				BackgroundColor = Color.Transparent
			};

			base.InnerContent = _mainScrollView;

			_mainScrollView.Scrolled += (sender, e) => {
				if (ScrollViewDidScroll != null)
				{
					ScrollViewDidScroll (sender, e);
				}

				// Bottom test: with content 1000 high and a viewport of 600, this fires once
				// ScrollY reaches 400, and again on every later scroll event past that point.
				if (((ScrollView)sender).ScrollY 
					>= ((ScrollView)sender).ContentSize.Height - ((ScrollView)sender).Height)
				{
					//lancio l'evento dell'utente
					if(ScrollViewDidScrollToBottom != null)
					{
						ScrollViewDidScrollToBottom (sender, e);
					}
				}
			};
		}
	}
}
