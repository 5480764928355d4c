/*
 * A tagged button that, on each click, hands its TaggedFields list itself, not a copy, to the
 * TaggedFieldsButtonClicked handler.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.EventsArgs;

namespace Valsaria.UI.Forms
{
	public class TaggedFieldsButton : TaggedButton, ITaggedFieldsButton
    {
		public IList<View> TaggedFields { get; set; }

		/// <summary>
		/// This is a settable delegate property rather than an event, so assigning it replaces any
		/// earlier handler.
		/// </summary>
		public EventHandler<FieldsButtonClickedEventArgs> TaggedFieldsButtonClicked { get; set; }

		public TaggedFieldsButton()
		{
			this.TaggedFields = new List<View>();
			this.Clicked += (sender, args) =>
			{
				this.TaggedFieldsButtonClicked?.Invoke(this, new FieldsButtonClickedEventArgs() { Fields = this.TaggedFields });
			};

		}
    }
}
