/*
 * Reminder list page with an "Aggiungi" toolbar item; selecting a row just clears the selection,
 * and ShowCourtesyMessage swaps the page's InnerContent for a centered silver "NothingToShow"
 * message.
 */
using System;
using Xamarin.Forms;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
using Prometheus.Navigation;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.User
{
	public partial class ReminderPage : LoadingPage
	{
		/// <summary>
		/// Holds the placeholder built by ShowCourtesyMessage; each call creates a new one.
		/// </summary>
		ContentView NothingToShowContent { set; get; }
		public ReminderPage()
		{
			InitializeComponent();

			ToolbarItems.Add(new ToolbarItem("Aggiungi", null, AddReminder));

			DidAppear += (sender, e) =>
			{
			};

		}

		void AddReminder()
		{
		}

		void DeleteRow(object sender, EventArgs e)
		{

		}
		void ReminderSelected(object sender, SelectedItemChangedEventArgs e)
		{
			_ = listview.SelectedItem;

			// Resetting the selection lets the same reminder be chosen again.
			listview.SelectedItem = null;

		}

		void ShowCourtesyMessage()
		{
			NothingToShowContent = new ContentView();
			NothingToShowContent.IsVisible = true;
			var MainStackLayout = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			var StackLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 13
			};
			Label NothingToShowLabel = new Label()
			{
				Text = Strings.Get("NothingToShow"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 20,
				TextColor = Color.Silver
			};
			StackLayout.Children.Add(NothingToShowLabel);
			MainStackLayout.Children.Add(StackLayout);
			NothingToShowContent.Content = MainStackLayout;
			// The freshly built message becomes the page's InnerContent, replacing what was shown
			// there.
			InnerContent = NothingToShowContent;

		}
	}
}
