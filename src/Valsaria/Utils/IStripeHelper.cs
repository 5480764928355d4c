/*
 * Platform contract for setting Stripe's default publishable key.
 */
namespace Valsaria.Utils
{
    public interface IStripeHelper
    {
        void SetDefaultPublishableKey(string key);
    }
}
