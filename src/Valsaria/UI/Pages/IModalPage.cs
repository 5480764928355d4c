using System;
namespace Valsaria.UI.Pages
{
    /// <summary>
    /// IModalPage Interface
    /// </summary>
    public interface IModalPage
    {
        /// <summary>
        /// A C# event with plain EventArgs, so no result is carried on dismiss.
        /// </summary>
        event EventHandler OnDismiss;
    }
}
