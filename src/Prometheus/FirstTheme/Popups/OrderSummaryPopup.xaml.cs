/*
 * Shows an order summary with confirm and cancel buttons. The constructor sets the title, adds a
 * price view for the order, then adds two buttons. Each button raises OnDismiss with a
 * PopupEventArgs, and its Result says which button was pressed.
 */
using System;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product.Core;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria;

namespace Prometheus.FirstTheme.Popups
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class OrderSummaryPopup : ContentPage, IPopup
	{

		/// <summary>
		/// Fixed at 10 and has no setter, unlike the other popups.
		/// </summary>
		public int Priority { get { return 10; } }
		public bool isBlocking { get; set; }
		public EventHandler OnDismiss { get; set; }
		public string UUID { get; set; }
		public bool SkipPopUpShowingRestrictions { get; set; }

		View IPopup.Content => Content;

		public OrderSummaryPopup(PrenotazioneNew orderToSummary)
		{
			InitializeComponent();
			titolo.Text = FirstTheme.Resources.Strings.Get("Summary");
			PrezziCarrelloView preziCarrelloView = new PrezziCarrelloView(orderToSummary, true);
			popupContent.Children.Add(preziCarrelloView);


			BorderedButton btn = new BorderedButton { MainColor = Color.Green, Text = Valsaria.Resources.Strings.Get("Confirm") };
			// Confirm reports Result true.
			btn.Clicked += (sender, e) => { OnDismiss?.Invoke(this, new PopupEventArgs(true)); };
			buttonView.Children.Add(btn);


			BorderedButton btn2 = new BorderedButton { MainColor = Color.Red, Text = Valsaria.Resources.Strings.Get("Cancel") };
			// Cancel reports Result false.
			btn2.Clicked += (sender, e) => { OnDismiss?.Invoke(this, new PopupEventArgs(false)); };
			buttonView.Children.Add(btn2);
		}

		/// <summary>
		/// OnDismiss listeners cast the EventArgs to this type to read the user's choice.
		/// </summary>
		public class PopupEventArgs : System.EventArgs
		{
			
			public bool Result { get; set; }

			public PopupEventArgs(bool result)
			{
				Result = result;
			}
		}

	}
}
