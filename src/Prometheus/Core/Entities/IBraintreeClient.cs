/*
 * Opens a payment drop-in for an amount in cents. It returns void, so results arrive only through
 * the three callbacks.
 */
using System;

namespace Prometheus.Core.Entities
{
    public interface IBraintreeClient
    {
        void ShowDropIn(int ammountInCents, string clientTokenOrTokenizationKey, Action<BTSelectedPaymentMethod> onNonceObtained, Action onCancellation, Action onError);
    }
}
