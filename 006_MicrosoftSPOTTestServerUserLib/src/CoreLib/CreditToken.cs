/*
 * Holds a prepaid credit token that can stand in for a card in a subscriber's billing setup.
 */
using System;

namespace Microsoft.SPOT.Test.Common.CoreLib
{
    [Serializable]
    public class CreditToken
    {
    }
}
