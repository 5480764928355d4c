/*
 * A page that exposes a settable list of child pages.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
    public interface IChildrenPage
    {
        IList<Page> Children { get; set; }
    }
}
