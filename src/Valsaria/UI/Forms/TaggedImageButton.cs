/*
 * Adds a settable string Tag to ImageButton to satisfy ITaggedButton.
 */
using System;
using Valsaria.UI.Widgets;


namespace Valsaria.UI.Forms
{
	public class TaggedImageButton : ImageButton, ITaggedButton
    {
		public String Tag { get; set; }
    }
}
