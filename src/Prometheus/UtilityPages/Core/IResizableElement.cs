/*
 * Lets an element be notified that a resize event was raised.
 */
namespace Prometheus.UtilityPages.Core
{
    public interface IResizableElement
    {
        void ResizeEventRaised();
    }
}
