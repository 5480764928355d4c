/*
 * StackLayout whose ItemsSource setter replaces Children with the given views; a null value throws
 * inside the try, leaving Children empty and the old ItemsSource kept.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
	public class SourcedStackLayout : StackLayout
	{
		IEnumerable<View> _itemsSource;
		public IEnumerable<View> ItemsSource
		{
			get => _itemsSource;
			set
			{
				try
				{
					Children.Clear();
					foreach (var item in value)
					{
						Children.Add(item);
					}
					_itemsSource = value;
				}
				catch (Exception)
				{

				}
			}
		}

		public SourcedStackLayout()
		{

		}
	}
}
