/*
 * Raises separate events when the keyboard is shown and when it is hidden.
 */
using System;

namespace Prometheus.Utils
{
    public interface IKeyboardService
    {
        event EventHandler KeyboardIsShown;
        event EventHandler KeyboardIsHidden;
    }
}
