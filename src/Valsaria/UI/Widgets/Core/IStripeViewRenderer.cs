/*
 * A card entry renderer: validity flags for the card, the expiry date and the CVC, the card
 * number, and token generation.
 */
using System;
namespace Valsaria.UI.Widgets.Core
{
    public interface IStripeViewRenderer
    {
        void GenerateToken();

        bool IsCardValid { get; }

        bool IsExirationDateValid { get; }

        bool IsCvcValid { get; }

        String GetCardNumber { get; }
    }
}
