/*
 * Models a test sign-in account and the sign-in site settings it belongs to. A Passport takes a
 * PassportProperty and reads its environment through it, and starts with the US default person and
 * a fixed password. PassportSite extends the settings with a numeric site id. GenerateUsername
 * builds a sign-in name from the current local time.
 */
using System;


namespace Microsoft.SPOT.Test.Server.UserLib
{
    [Serializable]
    public class Passport
    {
        public Person person;
        public string userName;
        /// <summary>
        /// Every Passport starts with this same password; the Password property only reads it.
        /// </summary>
        public string password = "password";

        public long puid = 0;
        public long puidHigh = 0;
        public long puidLow = 0;
        public bool isVirtual = false;
        public string VirtualPassportQueryString;
        public PassportProperty passportProperty;

        /// <summary>
        /// pp is stored as given; PassportEnvironment dereferences it later, so a null pp throws
        /// NullReferenceException there, not here.
        /// </summary>
        public Passport(PassportProperty pp)  
        {
            person = Person.CreateDefaultPerson();
            this.passportProperty = pp;
        }

        public string PassportEnvironment
        {
            get { return this.passportProperty.PassportEnvironment; }
        }
        public Person Person
        {
            get { return person; }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
        }

        public static string GenerateUsername()
        {
            // The clock is read once, and each part has two digits, so the names of two seconds in a year differ.
            DateTime now = DateTime.Now;
            string userName = "spotnet-"
                + now.Month.ToString("00")
                + now.Day.ToString("00")
                + now.Hour.ToString("00")
                + now.Minute.ToString("00")
                + now.Second.ToString("00")
                + "@mail.example";
            return userName;
        }
    }

    [Serializable]
    public class PassportProperty
    {
        public string environment;
        public string signupURL;
        public string signinURL;
        public string signoutURL;
        public string signupXmlURL;

        /// <summary>
        /// Stores the five settings as given, with no checks; the read-only properties below return
        /// them unchanged.
        /// </summary>
        public PassportProperty(string environment, string signupURL, string signinURL, string signoutURL, string signupXmlURL)
        {
            this.environment = environment;
            this.signupURL = signupURL;
            this.signinURL = signinURL;
            this.signoutURL = signoutURL;
            this.signupXmlURL = signupXmlURL;
        }

        public string PassportEnvironment
        {
            get
            {
                return environment;
            }
        }

        public string PassportSignUpURL
        {
            get
            {
                return signupURL;
            }
        }

        public string PassportSignInURL
        {
            get
            {
                return signinURL;
            }
        }
        public string PassportSignOutURL
        {
            get
            {
                return signoutURL;
            }
        }
        public string PassportSignUpXmlURL
        {
            get
            {
                return signupXmlURL;
            }
        }
 
    }

    [Serializable]
    public class PassportSite : PassportProperty
    {
        public int siteID;

        /// <summary>
        /// Passes the five settings to PassportProperty and adds only the site id.
        /// </summary>
        public PassportSite(int siteID, string environment, string signupURL, string signinURL, string signoutURL, string signupXmlURL)
            : base(environment, signupURL, signinURL, signoutURL, signupXmlURL)
        {
            this.siteID = siteID;
        }
        public int PassportSiteID
        {
            get
            {
                return siteID;
            }
        }

    }


}
