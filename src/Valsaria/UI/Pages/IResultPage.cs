using System;

namespace Valsaria.UI.Pages
{
    /// <summary>
    /// IResultPage
    /// Define an EvenHandler with a TResult generic object. Used to emit TResult object from this Page.
    /// </summary>
    public interface IResultPage<TResult>
    {
        /// <summary>
        /// Event handler for emit the TResult in page-showed places.
        /// </summary>
        event EventHandler<TResult> OnResult;
    }
}
