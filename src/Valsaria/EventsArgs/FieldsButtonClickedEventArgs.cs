/*
 * Event data that carries the field views tied to a button click.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Valsaria.EventsArgs
{
    public class FieldsButtonClickedEventArgs : EventArgs
    {
        public IList<View> Fields { get; set; }
    }
}
