/*
 * Describes a test subscriber's billing setup and maps service plans to plan identifier strings
 * for the US and Canada. BillingConfig holds a credit card, a credit token, the chosen plan and
 * its identifier, and CreateDefaultBillingConfig fills them for the default plan.
 * Get_ServicePlanGUID turns a plan, given as an enum value or its name, plus a locale code into an
 * identifier; Get_ServicePlanGUIDByWebName does the same from a plan description text; and
 * Get_ServicePlanNameByGUID maps an identifier back to the plan's enum name. The enum and the
 * identifier constants are paired by hand in each lookup, so they must stay in step.
 */
using System;
using Microsoft.SPOT.Test.Common.CoreLib;

namespace Microsoft.SPOT.Test.Server.UserLib
{
    [Serializable]
    public class BillingConfig
    {
        public CreditCard creditCard;
        /// <summary>
        /// CreateDefaultBillingConfig sets this to null while the plain constructor gives a blank
        /// token, so code reading either kind of setup must allow for both.
        /// </summary>
        public CreditToken creditToken;
        /// <summary>
        /// Identifier constants, one US and one CA entry for each ServicePlan member except
        /// Default, 15 per locale. They are const strings so the lookups below can use them as
        /// switch case labels; each value must stay distinct, since a repeated case label in one
        /// switch does not compile.
        /// </summary>
        [Serializable]
        public class ServicePlan_GUID
        {
            /// <summary>
            /// The GUID lookups return this same null for the default plan, and
            /// Get_ServicePlanNameByGUID has no case for it, so null maps back to null rather than
            /// to "Default".
            /// </summary>
            public const string Default = null; // null = default service plan
            public const string US_CurrentYearly = "5feab83f-c86a-403c-bbfb-65551fd481af";
            public const string US_CurrentMonthly1MonthFree = "f4c87974-d6ba-41dc-a98d-d826271761f9";
            public const string US_CurrentSyrarex6MonthFree = "51c9d379-eb9e-4675-a2b0-f54e9bc62c77";
            public const string US_Executive = "2be4252b-2466-4234-82cd-b4edd413925d";
            public const string US_CurrentBonus = "d1b49bb1-9d9c-4432-84d6-7b34dcef4df1";
            public const string US_One_Month_Free_Basic = "ae1b6900-a4e0-4d92-a194-e0fa96a8a13a";
            public const string US_Twelve_Month_Basic = "917f6bcb-2c07-41f9-b99a-81899acdb5f6";
            public const string US_One_Month_Free_Premium = "0334e081-8b95-4224-8899-e494244401d8";
            public const string US_Monthly_Premium = "79a6a442-983e-4d2e-b67b-c358d673380e";
            public const string US_Tweleve_Month_Premium = "3018ffe6-9818-41a2-9afe-fbf2b1198327";
            public const string US_Tweleve_Month_Premium_Upgrade = "5c90b095-9a4a-40ea-8821-9f92913f0783";
            public const string US_TKN_3_Month_Basic = "f91954b1-7414-4e2e-b40e-7e1af1731dc0";
            public const string US_TKN_12_Month_Basic = "84e1732e-b92b-45cd-a4f5-d2318d157840";
            public const string US_TKN_3_Month_Premium = "864f52b3-60aa-4c59-a862-e2d6c62599ba";
            public const string US_TKN_12_Month_Premium = "50704635-02ed-4912-b622-9f9ef75fedf3";
   
            /// <summary>
            /// Canada entries mirror the US names one for one; Get_ServicePlanGUID and
            /// Get_ServicePlanGUIDByWebName choose between the two lists only by the locale string.
            /// </summary>
            public const string CA_CurrentYearly = "fe40ea6c-e6db-4da3-8f70-1135a52755b7";
            public const string CA_CurrentMonthly1MonthFree = "c056346f-4045-44cd-8105-c80d0807679d";
            public const string CA_CurrentSyrarex6MonthFree = "5fbd462a-ac69-4bc1-bad3-103c41bd5e12";
            public const string CA_Executive = "ed299521-785b-449b-a6af-ed7e6f5b5744";
            public const string CA_CurrentBonus = "4c2beb4c-f58a-498d-9f29-b165ad86d559";
            public const string CA_One_Month_Free_Basic = "fa2c8c12-8d7d-4e79-8ebb-bed4e093b957";
            public const string CA_Twelve_Month_Basic = "969f7b25-f364-40b6-bef4-a4b40663bab2";
            public const string CA_One_Month_Free_Premium = "aa8ecf72-9c73-4ec4-bbe3-aad0ae6d3cc8";
            public const string CA_Monthly_Premium = "27401def-caae-4b4b-b0dd-3c501d8f3719";
            public const string CA_Tweleve_Month_Premium = "a27b47cb-9537-41d9-9d1d-71ced8c733e1";
            public const string CA_Tweleve_Month_Premium_Upgrade = "60fa90ab-c3a4-4929-8b7f-9d0603ff3e32";
            public const string CA_TKN_3_Month_Basic = "37e3c400-5c59-4a13-95b6-c2093597c50d";
            public const string CA_TKN_12_Month_Basic = "f127cb19-19aa-498b-81fc-c3fa259738bd";
            public const string CA_TKN_3_Month_Premium = "46cb1652-0aca-4852-9537-aa90780bce9d";
            public const string CA_TKN_12_Month_Premium = "012e2c94-77b3-4007-95f6-6411c0ba6e34";


        }
        /// <summary>
        /// Locale-free plan names. Get_ServicePlanGUID(String, String) parses these member names
        /// and Get_ServicePlanNameByGUID returns them as text, so renaming a member changes the
        /// strings callers pass in and get back. Default is 0, so a new BillingConfig starts on
        /// Default.
        /// </summary>
        public enum ServicePlan 
        {
            Default,
            CurrentYearly,
            CurrentMonthly1MonthFree,
            CurrentSyrarex6MonthFree,
            Executive,
            CurrentBonus ,
            One_Month_Free_Basic,
            Twelve_Month_Basic,
            One_Month_Free_Premium,
            Monthly_Premium,
            Tweleve_Month_Premium,
            Tweleve_Month_Premium_Upgrade ,
            TKN_3_Month_Basic,
            TKN_12_Month_Basic,
            TKN_3_Month_Premium,
            TKN_12_Month_Premium,
            };
        /// <summary>
        /// Nothing in this class keeps this in step with servicePlanGUID, so setting one never
        /// changes the other; a new BillingConfig and CreateDefaultBillingConfig both leave the
        /// pair at Default and null.
        /// </summary>
        public  ServicePlan servicePlan;
        public String servicePlanGUID;
        /// <summary>
        /// Gives a blank card and a blank token; CreateDefaultBillingConfig then replaces both, so
        /// the two ways of building a BillingConfig differ in card and token.
        /// </summary>
        public BillingConfig()
        {
            creditCard = new CreditCard();
            creditToken = new CreditToken();
        }

        public static BillingConfig CreateDefaultBillingConfig()
        {
            BillingConfig bc = new BillingConfig();
             // Replaces the constructor's blank card, and the next line drops the blank token.
             bc.creditCard = CreditCard.GetCreditCard();
             bc.creditToken = null;
             bc.servicePlan = ServicePlan.Default;
             bc.servicePlanGUID = null;
             return bc;
        }

        /// <summary>
        /// Parses plan as an exact, case-sensitive ServicePlan member name, then delegates. An
        /// unknown name throws ArgumentException and a null plan throws ArgumentNullException.
        /// Numeric text also parses: "1" gives CurrentYearly, while "99" gives an undefined value
        /// that the switch sends to its default branch, returning null.
        /// </summary>
        public static String Get_ServicePlanGUID(String plan, String locale)
        {
            return Get_ServicePlanGUID((ServicePlan) Enum.Parse(typeof(ServicePlan), plan), locale);
        }
        /// <summary>
        /// Chooses the plan's case, then the locale by exact, case-sensitive equality with "US" or
        /// "CA"; "us", null or any other locale leaves rtnPlan null. Example: (Executive, "CA")
        /// returns CA_Executive, while (Executive, "MX") returns null.
        /// </summary>
        public static String Get_ServicePlanGUID(ServicePlan plan, String locale)
        {
            // Starts null so every unmatched path reaches the return without extra else branches.
            String rtnPlan = null;
     
                switch (plan)
                {
                    // Every case below has this same shape, so adding a plan takes a new enum
                    // member, a US and a CA constant, and a matching case in each of the three
                    // lookups.
                    case ServicePlan.CurrentYearly:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_CurrentYearly;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_CurrentYearly;
                        break;
                    case ServicePlan.CurrentMonthly1MonthFree:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_CurrentMonthly1MonthFree;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_CurrentMonthly1MonthFree;
                        break;
                    case ServicePlan.CurrentSyrarex6MonthFree:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_CurrentSyrarex6MonthFree;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_CurrentSyrarex6MonthFree;
                        break;
                    case ServicePlan.Executive:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_Executive;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_Executive;
                        break;
                    case ServicePlan.CurrentBonus:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_CurrentBonus;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_CurrentBonus;
                        break;
                    case ServicePlan.One_Month_Free_Basic:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_One_Month_Free_Basic;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_One_Month_Free_Basic;
                        break;
                    case ServicePlan.Twelve_Month_Basic:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_Twelve_Month_Basic;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_Twelve_Month_Basic;
                        break;
                    case ServicePlan.One_Month_Free_Premium:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_One_Month_Free_Premium;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_One_Month_Free_Premium;
                        break;
                    case ServicePlan.Monthly_Premium:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_Monthly_Premium;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_Monthly_Premium;
                        break;
                    case ServicePlan.Tweleve_Month_Premium:
                        if (locale == "US")
                            rtnPlan  = ServicePlan_GUID.US_Tweleve_Month_Premium;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_Tweleve_Month_Premium;
                        break;
                    case ServicePlan.Tweleve_Month_Premium_Upgrade:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_Tweleve_Month_Premium_Upgrade;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_Tweleve_Month_Premium_Upgrade;
                        break;
                    case ServicePlan.TKN_3_Month_Basic:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_TKN_3_Month_Basic;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_TKN_3_Month_Basic;
                        break;
                    case ServicePlan.TKN_12_Month_Basic:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_TKN_12_Month_Basic;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_TKN_12_Month_Basic;
                        break;
                    case ServicePlan.TKN_3_Month_Premium:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_TKN_3_Month_Premium;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_TKN_3_Month_Premium;
                        break;
                    case ServicePlan.TKN_12_Month_Premium:
                        if (locale == "US")
                            rtnPlan = ServicePlan_GUID.US_TKN_12_Month_Premium;
                        else if (locale == "CA")
                            rtnPlan = ServicePlan_GUID.CA_TKN_12_Month_Premium;
                        break;
                    // Default and every value outside the enum share this branch, so an integer
                    // cast into ServicePlan that names no member returns null instead of throwing.
                    default:
                    case ServicePlan.Default:
                        rtnPlan = null;
                        break;
                }
      
            return rtnPlan;

        }
        /// <summary>
        /// Matches the whole description exactly, with case, spacing and punctuation included, then
        /// picks the identifier by locale just as Get_ServicePlanGUID does. Each of the 15
        /// non-default plans has at least one text here, and Default has none. Unknown text, a null
        /// description (no case label matches null) or a locale other than "US" or "CA" returns
        /// null.
        /// </summary>
        public static String Get_ServicePlanGUIDByWebName(String plan_WebName, String locale)
        {
 
            String rtnPlan = null;
            switch (plan_WebName)
            {
                // The four short "MSN Direct:" and purchase texts map one text per plan; "Monthly
                // plan" selects the CurrentMonthly1MonthFree identifiers.
                case "MSN Direct: Yearly plan":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_CurrentYearly;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_CurrentYearly;
                    break;
                case "MSN Direct: Monthly plan":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_CurrentMonthly1MonthFree;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_CurrentMonthly1MonthFree;
                    break;
                case "Included with Syrarex Smart Watch purchase.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_CurrentSyrarex6MonthFree;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_CurrentSyrarex6MonthFree;
                    break;
                case "MSN Direct: Bonus plan":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_CurrentBonus;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_CurrentBonus;
                    break;
                // The two texts differ only in price and map to the same plan; the price does not
                // choose the locale, so the $39.95 text with "US" still returns
                // US_One_Month_Free_Basic.
                case "First month free, thereafter just $54.95 + applicable taxes per year. Choose from any MSN Direct channel (subject to watch memory requirements), except for Outlook Calendar Sync and Personal Messages.":
                case "First month free, thereafter just $39.95 + applicable taxes per year. Choose from any MSN Direct channel (subject to watch memory requirements), except for Outlook Calendar Sync and Personal Messages.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_One_Month_Free_Basic;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_One_Month_Free_Basic;
                    break;
                case "Just $54.95 + applicable taxes per year. Choose from any MSN Direct channel (subject to watch memory requirements), except for Outlook Calendar Sync and Personal Messages.":
                case "Just $39.95 + applicable taxes per year. Choose from any MSN Direct channel (subject to watch memory requirements), except for Outlook Calendar Sync and Personal Messages.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_Twelve_Month_Basic;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_Twelve_Month_Basic;
                    break;
                // These differ from the Tweleve_Month_Premium texts further down only by the
                // closing free-month clause, so only the exact match tells the two plans apart.
                case "Add Outlook Calendar Sync and Personal Messages to the Smart Plan for an additional $25.00 + applicable taxes per year, and get the first month free!":
                case "Add Outlook Calendar Sync and Personal Messages to the Smart Plan for an additional $20.00 + applicable taxes per year, and get the first month free!":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_One_Month_Free_Premium;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_One_Month_Free_Premium;
                    break;
                // Both monthly prices select Monthly_Premium; as in every case here, only the
                // locale argument decides between the US and CA identifier.
                case "Just $13.95 + applicable taxes per month. Price includes all the channels that will fit on your watch plus Outlook Calendar Sync and Personal Messages (subject to watch memory requirements).":
                case "Just $9.95 + applicable taxes per month. Price includes all the channels that will fit on your watch plus Outlook Calendar Sync and Personal Messages (subject to watch memory requirements).":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_Monthly_Premium;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_Monthly_Premium;
                    break;
                case "Add Outlook Calendar Sync and Personal Messages to the Smart Plan for an additional $25.00 + applicable taxes per year.":
                case "Add Outlook Calendar Sync and Personal Messages to the Smart Plan for an additional $20.00 + applicable taxes per year.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_Tweleve_Month_Premium;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_Tweleve_Month_Premium;
                    break;
                // These are told apart from the Tweleve_Month_Premium texts by "for" in place of
                // "for an additional" and by the added sentence about the annual fee.
                case "Add Outlook Calendar Sync and Personal Messages to the Smart Plan for $25.00 + applicable taxes per year. After 12 months, the annual fee for the Smart Plan Plus will be applied.":
                case "Add Outlook Calendar Sync and Personal Messages to the Smart Plan for $20.00 + applicable taxes per year. After 12 months, the annual fee for the Smart Plan Plus will be applied.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_Tweleve_Month_Premium_Upgrade;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_Tweleve_Month_Premium_Upgrade;
                    break;
                // Each prepaid text has a single form with no price, so one string serves both
                // locales.
                case "3 months of pre-paid MSN Direct: Smart Plan. Choose from any MSN Direct channel (subject to watch memory requirements), except for Outlook Calendar Sync and Personal Messages.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_TKN_3_Month_Basic;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_TKN_3_Month_Basic;
                    break;
                case "12 months of pre-paid MSN Direct: Smart Plan. Choose from any MSN Direct channel (subject to watch memory requirements), except for Outlook Calendar Sync and Personal Messages.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_TKN_12_Month_Basic;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_TKN_12_Month_Basic;
                    break;
                case "3 months of pre-paid MSN Direct: Smart Plan Plus. Choose from any MSN Direct channel, plus Outlook Calendar Sync and Personal Messages (subject to watch memory requirements).":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_TKN_3_Month_Premium;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_TKN_3_Month_Premium;
                    break;
                case "12 months of pre-paid MSN Direct: Smart Plan Plus. Choose from any MSN Direct channel, plus Outlook Calendar Sync and Personal Messages (subject to watch memory requirements).":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_TKN_12_Month_Premium;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_TKN_12_Month_Premium;
                    break;

                // Executive comes last here, but case order in a string switch does not affect
                // which case matches.
                case "This offer is for executives and other VIPs.":
                    if (locale == "US")
                        rtnPlan = ServicePlan_GUID.US_Executive;
                    else if (locale == "CA")
                        rtnPlan = ServicePlan_GUID.CA_Executive;
                    break;

            }
            return rtnPlan;

        }
        /// <summary>
        /// Reverses the two GUID lookups: each of the 30 identifiers maps to the ServicePlan member
        /// name of its plan, which is text that Get_ServicePlanGUID(String, String) accepts back.
        /// Example: CA_Monthly_Premium gives "Monthly_Premium", and passing that with "US" returns
        /// US_Monthly_Premium, so a round trip can change locale.
        /// </summary>
        public static String Get_ServicePlanNameByGUID(String sGUID)
        {
            String sPlanName = null;
            // A string switch compares exactly and ordinally, so an uppercase or brace-wrapped
            // identifier, such as Guid.ToString("B") gives, matches nothing.
            switch (sGUID)
            {
                case ServicePlan_GUID.US_CurrentYearly:
                    // Concatenating with "" turns the enum value into its member name text,
                    // "CurrentYearly" here; every case below uses the same form.
                    sPlanName = "" + ServicePlan.CurrentYearly;
                    break;
                case ServicePlan_GUID.US_CurrentMonthly1MonthFree:
                    sPlanName = "" + ServicePlan.CurrentMonthly1MonthFree;
                    break;
                case ServicePlan_GUID.US_CurrentSyrarex6MonthFree:
                    sPlanName = "" + ServicePlan.CurrentSyrarex6MonthFree;
                    break;
                case ServicePlan_GUID.US_Executive:
                    sPlanName = "" + ServicePlan.Executive;
                    break;
                case ServicePlan_GUID.US_CurrentBonus:
                    sPlanName = "" + ServicePlan.CurrentBonus;
                    break;
                case ServicePlan_GUID.US_One_Month_Free_Basic:
                    sPlanName = "" + ServicePlan.One_Month_Free_Basic;
                    break;
                case ServicePlan_GUID.US_Twelve_Month_Basic:
                    sPlanName = "" + ServicePlan.Twelve_Month_Basic;
                    break;
                case ServicePlan_GUID.US_One_Month_Free_Premium:
                    sPlanName = "" + ServicePlan.One_Month_Free_Premium;
                    break;
                case ServicePlan_GUID.US_Monthly_Premium:
                    sPlanName = "" + ServicePlan.Monthly_Premium;
                    break;
                case ServicePlan_GUID.US_Tweleve_Month_Premium:
                    sPlanName = "" + ServicePlan.Tweleve_Month_Premium;
                    break;
                case ServicePlan_GUID.US_Tweleve_Month_Premium_Upgrade:
                    sPlanName = "" + ServicePlan.Tweleve_Month_Premium_Upgrade;
                    break;
                case ServicePlan_GUID.US_TKN_3_Month_Basic:
                    sPlanName = "" + ServicePlan.TKN_3_Month_Basic;
                    break;
                case ServicePlan_GUID.US_TKN_12_Month_Basic:
                    sPlanName = "" + ServicePlan.TKN_12_Month_Basic;
                    break;
                case ServicePlan_GUID.US_TKN_3_Month_Premium:
                    sPlanName = "" + ServicePlan.TKN_3_Month_Premium;
                    break;
                case ServicePlan_GUID.US_TKN_12_Month_Premium:
                    sPlanName = "" + ServicePlan.TKN_12_Month_Premium;
                    break;
                //----------------------------------------////----------------------------------------
                // Also handle Canada servicePlan ServiceLocale.
                //----------------------------------------////----------------------------------------
                case ServicePlan_GUID.CA_CurrentYearly:
                    sPlanName = "" + ServicePlan.CurrentYearly;
                    break;
                case ServicePlan_GUID.CA_CurrentMonthly1MonthFree:
                    sPlanName = "" + ServicePlan.CurrentMonthly1MonthFree;
                    break;
                case ServicePlan_GUID.CA_CurrentSyrarex6MonthFree:
                    sPlanName = "" + ServicePlan.CurrentSyrarex6MonthFree;
                    break;
                case ServicePlan_GUID.CA_Executive:
                    sPlanName = "" + ServicePlan.Executive;
                    break;
                case ServicePlan_GUID.CA_CurrentBonus:
                    sPlanName = "" + ServicePlan.CurrentBonus;
                    break;
                case ServicePlan_GUID.CA_One_Month_Free_Basic:
                    sPlanName = "" + ServicePlan.One_Month_Free_Basic;
                    break;
                case ServicePlan_GUID.CA_Twelve_Month_Basic:
                    sPlanName = "" + ServicePlan.Twelve_Month_Basic;
                    break;
                case ServicePlan_GUID.CA_One_Month_Free_Premium:
                    sPlanName = "" + ServicePlan.One_Month_Free_Premium;
                    break;
                case ServicePlan_GUID.CA_Monthly_Premium:
                    sPlanName = "" + ServicePlan.Monthly_Premium;
                    break;
                case ServicePlan_GUID.CA_Tweleve_Month_Premium:
                    sPlanName = "" + ServicePlan.Tweleve_Month_Premium;
                    break;
                case ServicePlan_GUID.CA_Tweleve_Month_Premium_Upgrade:
                    sPlanName = "" + ServicePlan.Tweleve_Month_Premium_Upgrade;
                    break;
                case ServicePlan_GUID.CA_TKN_3_Month_Basic:
                    sPlanName = "" + ServicePlan.TKN_3_Month_Basic;
                    break;
                case ServicePlan_GUID.CA_TKN_12_Month_Basic:
                    sPlanName = "" + ServicePlan.TKN_12_Month_Basic;
                    break;
                case ServicePlan_GUID.CA_TKN_3_Month_Premium:
                    sPlanName = "" + ServicePlan.TKN_3_Month_Premium;
                    break;
                case ServicePlan_GUID.CA_TKN_12_Month_Premium:
                    sPlanName = "" + ServicePlan.TKN_12_Month_Premium;
                    break;
            }
            // Null when sGUID is null, is Default's identifier, or matches none of the 30
            // constants exactly.
            return sPlanName;
        }


    }
}
