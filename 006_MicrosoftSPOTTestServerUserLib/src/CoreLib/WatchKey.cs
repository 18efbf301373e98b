/*
 * Holds the key of the test subscriber's watch; a new key is blank until a test assigns one.
 */
using System;

namespace Microsoft.SPOT.Test.Common.CoreLib
{
    [Serializable]
    public class WatchKey
    {
        public String Key;

        // default constructor
        public WatchKey()
        {
        }
    }
}
