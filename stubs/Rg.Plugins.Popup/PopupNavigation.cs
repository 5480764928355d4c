// Stand-in of package Rg.Plugins.Popup (not served here) for the headless host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    // Headless popup stack: the top popup covers the current page until it is removed.
    public class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();
        readonly object _lock = new object();

        public IReadOnlyList<PopupPage> PopupStack { get { lock (_lock) return _stack.ToArray(); } }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_lock)
            {
                if (_stack.Contains(page)) return Task.FromException(new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again"));
                _stack.Add(page);
            }
            if (page.Parent == null && Application.Current != null) page.Parent = Application.Current.MainPage ?? (Element)Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_lock) top = _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
            // An empty stack gives a completed task here, where the library's PopAsync fails.
            return top == null ? Task.CompletedTask : RemovePageAsync(top, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            // A null page, or one not on the stack, is ignored in this stub; the library rejects
            // both with an error.
            if (page == null) return Task.CompletedTask;
            lock (_lock)
                if (!_stack.Remove(page)) return Task.CompletedTask;
            page.SendDisappearing();
            if (Application.Current != null && (page.Parent == Application.Current.MainPage || page.Parent == Application.Current)) page.Parent = null;
            return Task.CompletedTask;
        }
    }

    public static class PopupNavigation
    {
        static readonly PopupNavigationImpl _instance = new PopupNavigationImpl();

        public static IPopupNavigation Instance => _instance;

        public static Task PushAsync(PopupPage page, bool animate = true) => _instance.PushAsync(page, animate);
        public static Task RemovePageAsync(PopupPage page, bool animate = true) => _instance.RemovePageAsync(page, animate);
    }
}
