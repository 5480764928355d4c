/*
 * Image button that carries a list of views and, when clicked, raises TaggedFieldsButtonClicked
 * with that list. The event args hold the same list instance, not a copy.
 */
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System;

namespace Valsaria.UI.Forms
{
    public class TaggedFieldsImageButton : TaggedImageButton, ITaggedFieldsButton
    {
        public IList<View> TaggedFields { get; set; }

        public EventHandler<Valsaria.EventsArgs.FieldsButtonClickedEventArgs> TaggedFieldsButtonClicked { get; set; }

        public TaggedFieldsImageButton()
        {
            // Starts empty, so a click with no assigned fields still raises the event with an
            // empty list.
            TaggedFields = new List<View>();
            Clicked += (sender, args) =>
            {
                TaggedFieldsButtonClicked?.Invoke(this, new Valsaria.EventsArgs.FieldsButtonClickedEventArgs()
                {
                    Fields = TaggedFields
                });
            };
        }
    }
}
