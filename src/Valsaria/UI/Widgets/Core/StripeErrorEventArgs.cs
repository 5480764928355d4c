/*
 * Event data carrying which StripeError occurred, set at construction and changeable later.
 */
using System;

namespace Valsaria.UI.Widgets.Core
{
    public class StripeErrorEventArgs : EventArgs
    {
        public StripeError ErrorType { get; set; }

        public StripeErrorEventArgs(StripeError errorType)
        {
            ErrorType = errorType;
        }

    }
}
