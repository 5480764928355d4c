/*
 * Builds a themed popup that reports a TResult through its OnResult handler.
 */
using System;
using Valsaria.UI.Pages;

namespace Valsaria.UI.Themes
{
    public interface IThemedPopupForResult<TResult>
    {
        IPopupForResult<TResult> GetThemedPopup(params Object[] args);
    }
}
