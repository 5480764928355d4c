/*
 * Shared contract of tagged form fields: flags, tag, kind, string value, title and background,
 * with a value-changed event.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Valsaria.UI.Forms
{
	public interface ITaggedField
	{
		bool IsVisible { get; set; }

		bool IsRequired { get; set; }

		bool IsEnabled { get; set; }

		String Tag { get; set; }

		FieldType Type { get; }

		string Value { get; set; }

		string Title { get; set; }

		Color BackgroundColor { get; set; }

        event EventHandler<OnValueChangedEventArgs> OnValueChanged;
	}

	/// <summary>
	/// Array fields add a get-only string dictionary of values.
	/// </summary>
	public interface ITaggedFieldArray : ITaggedField
	{
		Dictionary<String, String> Values { get; }
	}
}
