/*
 * Holds the key of the test subscriber's watch.
 */
using System;

namespace Microsoft.SPOT.Test.Common.CoreLib
{
    [Serializable]
    public class WatchKey
    {
    }
}
