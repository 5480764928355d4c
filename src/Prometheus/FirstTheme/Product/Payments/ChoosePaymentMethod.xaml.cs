/*
 * Shows a list of payment methods, one row each, and reports the chosen method through
 * MethodChoosen. The rows are built once, on the first appearance of the page, into the shared
 * PaymentSection, whose list backs the list view. Each row is a PayMetLorvaraCustomView that holds
 * both the drawn layout and its PaymentMethod, so the selection handler can pass the method itself
 * to subscribers. Methods with HasEcommerce set also show a strip of card logos chosen by their
 * gateway.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Product.Payments
{
	public partial class ChoosePaymentMethod : LoadingPage
	{
		List<PaymentMethod> PaymentMethods { get; set; }

		/// <summary>
		/// Raised with the selected PaymentMethod as sender and empty EventArgs, so handlers must
		/// cast sender rather than expect the page.
		/// </summary>
		public EventHandler MethodChoosen { get; set; }

		/// <summary>
		/// Stays true until the first appearance builds the rows. Without it, every reappearance
		/// would append another copy of each method to the shared section list, which is never
		/// cleared.
		/// </summary>
		bool _reloadFlag = true;

		/// <summary>
		/// One shared section whose DataSource must stay a List of ILorvaraListViewItem, because
		/// BuildPage casts it back to that type to add rows.
		/// </summary>
		public ILorvaraListViewSection PaymentSection { get; set; } = new FormListViewSection()
		{
			DataSource = new List<ILorvaraListViewItem>(),
			SectionTitle = Strings.Get("ChoosePaymentMethod")
		};

		public ChoosePaymentMethod(List<PaymentMethod> paymentMethods)
		{
			InitializeComponent();
			PaymentMethods = paymentMethods;
			this.DidAppear += (sender, e) =>
			{
				if (_reloadFlag)
				{
					BuildPage();
					_reloadFlag = false;
				}
			};
			listview.CellSelected += (sender, e) =>
			{
				// Only rows of type PayMetLorvaraCustomView raise the event; any other selected
				// item is ignored.
				if (e.SelectedItem is PayMetLorvaraCustomView selectedItem)
				{
					var payMeth = selectedItem.PayMeth;
					MethodChoosen?.Invoke(payMeth, new EventArgs());
				}
			};
		}

		void BuildPage()
		{
			// With a null or empty list no sections are ever assigned, so the list view stays as
			// the XAML left it.
			if (PaymentMethods == null || PaymentMethods.Count == 0)
			{
				return;
			}
			var sections = new List<ILorvaraListViewSection>();
			foreach (var met in PaymentMethods)
			{
				var layout = new StackLayout()
				{
					BackgroundColor = Color.White,
					Padding = new Thickness(0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0
				};
				var title = new Label()
				{
					Text = met.Method,
					Margin = new Thickness(15, 10, 15, 10),
					TextColor = Color.FromHex("#333333"),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					FontSize = 16,
					FontFamily = Device.OnPlatform<string>("HelveticaNeue", null, null),
				};
				layout.Children.Add(title);
				var detail = new Label()
				{
					Text = met.Text,
					Margin = new Thickness(15, 0, 15, 10),
					TextColor = Color.Gray,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					FontSize = 13,
					FontFamily = Device.OnPlatform<string>("HelveticaNeue-Thin", null, null),
				};
				layout.Children.Add(detail);
				// Only methods flagged HasEcommerce get the logo strip; the others show just the
				// title and the detail.
				if (met.HasEcommerce)
				{
					var forms = GetCreditCardView(met);
					forms.Margin = new Thickness(15, 0, 15, 10);
					layout.Children.Add(forms);
				}
				// A silver stack 0.5 high serves as the row's bottom divider.
				var separator = new StackLayout()
				{
					HeightRequest = 0.5,
					BackgroundColor = Color.Silver,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
				};
				layout.Children.Add(separator);

				// Pairs the drawn row with its method so that CellSelected can recover the method.
				var pay_mer = new PayMetLorvaraCustomView
				{
					CustomView = layout,
					PayMeth = met
				};
				((List<ILorvaraListViewItem>)PaymentSection.DataSource).Add(pay_mer);
			}
			// Every method lands in the one PaymentSection, so the list always has a single
			// section.
			sections.Add(PaymentSection);
			listview.Sections = sections;
			listview.ReloadListView();
		}

		Xamarin.Forms.View GetCreditCardView(PaymentMethod met)
		{
			var layout = new WrapLayout();
			var listImages = new List<string>();
			// Gateway names match exactly and case-sensitively. Stripe gives four logos and
			// Braintree nine. Any other value returns an empty WrapLayout, which the caller still
			// adds.
			switch (met.Gateway)
			{
				case "Stripe":
					listImages.Add("visa1.png");
					listImages.Add("mastercard1.png");
					listImages.Add("americanExpress.png");
					listImages.Add("logo3ds.png");
					break;
				case "Braintree":
					listImages.Add("visa1.png");
					listImages.Add("mastercard1.png");
					listImages.Add("maestro1.png");
					listImages.Add("jcb.png");
					listImages.Add("discoverNetworLogo.png");
					listImages.Add("americanExpress.png");
					listImages.Add("dinersclub.png");
					listImages.Add("unionpay.png");
					listImages.Add("paypal.png");
					break;
				default:
					break;
			}
			for (int i = 0; i < listImages.Count; i++)
			{
				// Each logo is requested at 34 by 21 and fitted inside that box without cropping.
				var image = new Xamarin.Forms.Image()
				{
					Aspect = Aspect.AspectFit,
					Source = ImageSource.FromFile(listImages[i]),
					HeightRequest = 21,
					WidthRequest = 34
				};
				layout.Children.Add(image);
			}
			return layout;
		}
	}

	/// <summary>
	/// Row item that carries the PaymentMethod it draws, read back in the CellSelected handler.
	/// </summary>
	public class PayMetLorvaraCustomView : LorvaraCustomViewObject
	{
		public PaymentMethod PayMeth { get; set; }
		public PayMetLorvaraCustomView()
		{
		}
	}
}
