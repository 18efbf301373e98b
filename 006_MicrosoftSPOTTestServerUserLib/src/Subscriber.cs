/*
 * Groups a test subscriber's region, environment, watch key, sign-in account and billing setup in
 * one serializable object.
 */
using System;
using Microsoft.SPOT.Test.Common.CoreLib;

namespace Microsoft.SPOT.Test.Server.UserLib
{
    [Serializable]
    public class Subscriber
    {
        public string region;
        public string environment;
        public WatchKey watchKey;
        public Passport passport;
        public BillingConfig billingConfig;
        public bool isSubscribed { get { return _IsSubscribed; } }
        public Boolean _IsSubscribed = false;

        public Subscriber()
        {
            watchKey = new WatchKey();
            // Left null here because a Passport can only be built from a PassportProperty.
            passport = null;
            billingConfig = new BillingConfig();

        }

    }
}
