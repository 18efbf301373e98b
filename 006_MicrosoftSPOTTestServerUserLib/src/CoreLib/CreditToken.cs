/*
 * Holds a prepaid credit token that can stand in for a card in a subscriber's billing setup; a
 * new token is blank.
 */
using System;

namespace Microsoft.SPOT.Test.Common.CoreLib
{
    [Serializable]
    public class CreditToken
    {
        public String Token;

        // default constructor
        public CreditToken()
        {
        }
    }
}
