/*
 * Exposes read-only chat, phone and check-in commands that a showcase page can bind to.
 */
using System.Windows.Input;

namespace Prometheus.Core.IViewModels
{
    public interface IShowcasePageViewModel
    {
        #region SimpleCommands
        ICommand ChatButtonCommand { get; }
        ICommand PhoneButtonCommand { get; }
        ICommand CheckinButtonCommand { get; }
        #endregion
    }
}
