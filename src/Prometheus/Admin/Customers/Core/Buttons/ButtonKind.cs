/*
 * Defines two button kinds, a filled one and a border-only one.
 */
namespace Prometheus.Admin.Customers.Core.Buttons
{
    public enum ButtonKind { Full, OnlyBorder }

}
