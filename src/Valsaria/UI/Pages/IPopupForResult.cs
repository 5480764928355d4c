using System;
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
    /// <summary>
    /// <para>IPopupForResult and extends IPopup</para>
    /// <para>Implements all IPopup requirements, add the following:</para>
    /// <para>Define an EvenHandler with a TReturn generic object for showing popups forResult. You can capture the closed popup value using a comun EventHandler.<para/>
    /// </summary>
    public interface IPopupForResult<TReturn> : IPopup
    {
        /// <summary>
        /// Event handler for emit the TResult in popup-showed places.
        /// </summary>
        EventHandler<OnPopupResultEventArgs<TReturn>> OnResult { get; set; }
    }
}
