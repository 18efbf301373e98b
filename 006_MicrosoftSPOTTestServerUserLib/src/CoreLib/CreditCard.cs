/*
 * Holds a test credit card for a subscriber's billing setup; GetCreditCard gives the card that
 * CreateDefaultBillingConfig uses.
 */
using System;

namespace Microsoft.SPOT.Test.Common.CoreLib
{
    [Serializable]
    public class CreditCard
    {
        public static CreditCard GetCreditCard()
        {
            return new CreditCard();
        }
    }
}
