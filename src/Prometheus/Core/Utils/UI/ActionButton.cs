using System;
using Xamarin.Forms;

namespace Prometheus.Core.Utils.UI
{
    /// <summary>
    /// A button that runs its action on each click; a null action leaves the Clicked event to the caller.
    /// </summary>
    public class ActionButton : Button
    {
        public ActionButton(string text, Action action)
        {
            Text = text;
            Clicked += (sender, e) => action?.Invoke();
        }
    }
}
