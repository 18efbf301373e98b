/*
 * Tests the BillingConfig lookups between service plans, locales, GUIDs and web names, and the
 * defaults from BillingConfig, Person and Passport. Each test only calls static lookups or
 * factories, so the tests share no state.
 */
using System;
using System.Linq;
using Microsoft.SPOT.Test.Server.UserLib;
using Xunit;
using Plan = Microsoft.SPOT.Test.Server.UserLib.BillingConfig.ServicePlan;

namespace Tests.UserLib006
{
    public class UserLibTests
    {
        [Fact]
        public void EveryPlanAndLocaleRoundTripsThroughItsGuid()
        {
            var guids = new System.Collections.Generic.HashSet<string>();
            // Default is skipped because it has no GUID in any locale, as asserted below.
            foreach (Plan plan in Enum.GetValues(typeof(Plan)).Cast<Plan>().Where(p => p != Plan.Default))
                foreach (string locale in new[] { "US", "CA" })
                {
                    string guid = BillingConfig.Get_ServicePlanGUID(plan, locale);
                    // HashSet.Add returns false on a repeat, so every plan and locale pair must
                    // get its own GUID. The message names the failing pair.
                    Assert.True(guids.Add(guid), plan + " " + locale);
                    // The string overload must agree with the enum overload, and the reverse
                    // lookup must return the enum's name.
                    Assert.Equal(guid, BillingConfig.Get_ServicePlanGUID(plan.ToString(), locale));
                    Assert.Equal(plan.ToString(), BillingConfig.Get_ServicePlanNameByGUID(guid));
                }
            // Two locales per plan make 30 GUIDs, so 15 plans besides Default are expected.
            Assert.Equal(30, guids.Count);
        }

        [Fact]
        public void LookupsByWebNameAndTheirMisses()
        {
            Assert.Equal(BillingConfig.ServicePlan_GUID.CA_CurrentYearly, BillingConfig.Get_ServicePlanGUIDByWebName("MSN Direct: Yearly plan", "CA"));
            Assert.Equal(BillingConfig.ServicePlan_GUID.US_CurrentMonthly1MonthFree, BillingConfig.Get_ServicePlanGUIDByWebName("MSN Direct: Monthly plan", "US"));
            Assert.Null(BillingConfig.Get_ServicePlanGUIDByWebName("MSN Direct: Yearly plan", "MX"));
            Assert.Null(BillingConfig.Get_ServicePlanGUIDByWebName("No such plan", "US"));
            // Executive resolves with "US" in the loop above, so this null shows that the locale
            // match is case-sensitive.
            Assert.Null(BillingConfig.Get_ServicePlanGUID(Plan.Executive, "us"));
            Assert.Null(BillingConfig.Get_ServicePlanGUID(Plan.Default, "US"));
            Assert.Null(BillingConfig.Get_ServicePlanNameByGUID(Guid.NewGuid().ToString()));
            Assert.Null(BillingConfig.Get_ServicePlanNameByGUID(null));
            // An unknown plan name throws, while an unknown GUID or web name returns null.
            Assert.Throws<ArgumentException>(() => BillingConfig.Get_ServicePlanGUID("NoSuchPlan", "US"));
        }

        [Fact]
        public void DefaultBillingPersonAndUsername()
        {
            var bc = BillingConfig.CreateDefaultBillingConfig();
            Assert.Null(bc.creditToken);
            Assert.Equal(Plan.Default, bc.servicePlan);
            Assert.Equal("Canada", Person.CreateDefaultPerson(Person.Locale.CA).Country);
            Assert.Null(Person.CreateDefaultPerson((Person.Locale)5).City);
            Assert.Matches(@"^spotnet-\d+@mail\.example$", Passport.GenerateUsername());
        }
    }
}
