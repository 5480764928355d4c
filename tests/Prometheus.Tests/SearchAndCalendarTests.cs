/*
 * Unit tests for two library widgets, each built on the UI thread through Boot.OnMain: a search
 * page that loads results in segments and a month calendar. Small subclasses supply what the
 * widgets need, such as a template selector, a first enabled day and a dot count per day. The
 * tests then inspect the resulting views directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valsaria.EventsArgs;
using Valsaria.UI.Pages;
using Valsaria.UI.Pages.Core;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xunit;

namespace Prometheus.Tests
{
	public class SearchAndCalendarTests
	{
		/// <summary>
		/// A result row that is never the loader placeholder.
		/// </summary>
		sealed class Item : ISearchableItem { public bool IsLoader => false; }

		sealed class Selector : SearchDataTemplateSelector
		{
			protected override DataTemplate GetLoaderDataTemplate(ISearchableItem i, BindableObject c) => new DataTemplate(typeof(TextCell));
			protected override DataTemplate GetResultDataTemplate(ISearchableItem i, BindableObject c) => new DataTemplate(typeof(TextCell));
		}

		sealed class Search : SearchPage
		{
			public Search() { InitializeComponents(true); }
			protected override SearchDataTemplateSelector GetDataTemplateSelector() => new Selector();
			Xamarin.Forms.ListView List => this.FindByName<Xamarin.Forms.ListView>("ListView");
			/// <summary>
			/// Rows copies the list's current items, including the loader row.
			/// </summary>
			public IList<object> Rows => List.ItemsSource.Cast<object>().ToList();
			/// <summary>The list shows its last row, as scrolling to the end does.</summary>
			public void ScrollToEnd() => List.SendCellAppearing(new TextCell { BindingContext = Rows.Last() });
		}

		[Fact]
		public void SearchPageAsksForOneSegmentAtATimeUntilAnEmptyOne()
		{
			Boot.OnMain(() =>
			{
				var page = new Search();
				var requests = new List<NewSearchEventArgs>();
				page.NewSearchRequest += (s, e) => requests.Add(e);
				page.SendAppearing();
				Assert.Single(requests);
				Assert.Equal(0, requests[0].Segment);
				Assert.Equal("", requests[0].Query);

				// Segment 0 is still awaited, so scrolling asks for nothing more.
				page.ScrollToEnd();
				Assert.Single(requests); // a segment is pending
				page.AddNewItems(new List<ISearchableItem> { new Item(), new Item() });
				// The two results plus the loader row appended after them make three rows.
				Assert.Equal(3, page.Rows.Count);
				Assert.True(((ISearchableItem)page.Rows.Last()).IsLoader);

				page.ScrollToEnd();
				Assert.Equal(2, requests.Count);
				Assert.Equal(1, requests[1].Segment);
				// An empty segment removes the loader and ends paging: the list keeps only the two
				// results, and a further scroll asks for nothing.
				page.AddNewItems(new List<ISearchableItem>());
				Assert.Equal(2, page.Rows.Count);
				page.ScrollToEnd();
				Assert.Equal(2, requests.Count);
			});
		}

		static readonly DateTime Month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

		sealed class Calendar : Valsaria.UI.Widgets.CalendarView
		{
			/// <summary>
			/// The date passed is the first enabled day: day 9 is disabled and day 10 is enabled.
			/// </summary>
			public Calendar() : base(Month.AddDays(9)) { }
			/// <summary>
			/// Day 24 asks for 5 dots to show that the grid caps them, day 20 asks for one, and
			/// every other day for none.
			/// </summary>
			public override int NumberOfDots(DateTime date) => date.Day == 24 ? 5 : date.Day == 20 ? 1 : 0;
		}

		[Fact]
		public void CalendarShowsTheMonthGridWithEventDots()
		{
			Boot.OnMain(() =>
			{
				var calendar = new Calendar();
				// Day cells are the StackLayouts whose first child is a GridButton. Other grid
				// children are left out, so the count equals the month's length.
				var days = calendar.CalendarGrid.Children.OfType<StackLayout>().Where(c => c.Children.FirstOrDefault() is Valsaria.UI.Widgets.GridButton).ToList();
				Assert.Equal(DateTime.DaysInMonth(Month.Year, Month.Month), days.Count);
				GridButton Day(int d) => (GridButton)days[d - 1].Children[0];
				int Dots(int d) => ((FlexLayout)days[d - 1].Children[1]).Children.Count;
				Assert.Equal(3, Dots(24)); // capped at MaxDotForDay
				Assert.Equal(1, Dots(20));
				Assert.Equal(0, Dots(21));
				Assert.False(Day(9).IsEnabled);
				Assert.True(Day(10).IsEnabled);
				int Column(int d) => Grid.GetColumn(days[d - 1]);
				// Columns start on Monday. DayOfWeek counts Sunday as 0, so adding 6 and taking
				// the result mod 7 maps Monday to 0 and Sunday to 6.
				Assert.Equal(((int)Month.DayOfWeek + 6) % 7, Column(1)); // Monday first
				Assert.Equal(1, Grid.GetRow(days[0]));
			});
		}
	}
}
