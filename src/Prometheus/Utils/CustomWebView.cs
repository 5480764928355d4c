using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prometheus.Utils
{
    /// <summary>
    /// WebView that keeps the addresses it has shown: CurrentChanged fires each time a different
    /// page finishes loading, and CustomCanGoBack is true while there is an earlier one to return to.
    /// </summary>
    public class CustomWebView : WebView
    {
        readonly List<string> _history = new List<string>();

        public EventHandler CurrentChanged { get; set; }

        public bool CustomCanGoBack => _history.Count > 1;

        public CustomWebView()
        {
            Navigated += (sender, e) =>
            {
                if (e.Result != WebNavigationResult.Success || (_history.Count > 0 && _history[_history.Count - 1] == e.Url))
                    return;
                if (e.NavigationEvent == WebNavigationEvent.Back && _history.Count > 1)
                {
                    _history.RemoveAt(_history.Count - 1);
                    _history[_history.Count - 1] = e.Url;
                }
                else
                    _history.Add(e.Url);
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            };
        }
    }
}
