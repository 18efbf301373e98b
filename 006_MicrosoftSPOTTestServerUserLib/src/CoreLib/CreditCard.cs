/*
 * Holds a test credit card for a subscriber's billing setup. A new card is blank; GetCreditCard
 * gives the filled-in test card that CreateDefaultBillingConfig uses.
 */
using System;

namespace Microsoft.SPOT.Test.Common.CoreLib
{
    [Serializable]
    public class CreditCard
    {
        public String CardType;
        public String CardNumber;
        public String ExpirationMonth;
        public String ExpirationYear;
        public String NameOnCard;

        // default constructor
        public CreditCard()
        {
        }

        public static CreditCard GetCreditCard()
        {
            CreditCard cc = new CreditCard();
            cc.CardType = "VISA";
            cc.CardNumber = "4111111111111111";
            cc.ExpirationMonth = "12";
            cc.ExpirationYear = (DateTime.Now.Year + 2).ToString();
            cc.NameOnCard = "Tester Spot";
            return cc;
        }
    }
}
