/*
 * Stripe failure kinds: Generic (0) or CardError (1).
 */
namespace Valsaria.UI.Widgets.Core
{
    public enum StripeError
    {
        Generic,
        CardError
    }
}
