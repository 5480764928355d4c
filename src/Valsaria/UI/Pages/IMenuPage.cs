/*
 * A menu page with an untyped item source, a selected item and a selection-changed event.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
	public interface IMenuPage
	{
		object SelectedMenuItem { get; set; }

		IEnumerable MenuItemsSource { get; set; }

		event EventHandler<SelectedItemChangedEventArgs> MenuItemSelected;
	}
}
