using System;
using Prometheus.Core.IViewModels;
using Valsaria.UI.Pages;
using static Valsaria.UI.Themes.Instantiator;

namespace Prometheus.Core.Navigation
{
    /// <summary>
    /// Interface for greenal menu items, define the action to perform when the click event is raised
    /// </summary>
    public interface IMenuSelectableItem
    {
        InstanceNewPage GetPageToPush();

        /// <summary>
        /// Returns a handler, not a result, so the caller decides when to invoke it.
        /// </summary>
        EventHandler GetAction();

        /// <summary>
        /// Nullable, so null is a third state distinct from false.
        /// </summary>
        bool? GetShowAdminActivities();
    }
}
