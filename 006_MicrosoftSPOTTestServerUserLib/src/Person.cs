/*
 * Holds a test person's name, postal address and phone parts, and builds a filled-in default
 * person for the US or Canada. The parameterless factory passes US to the locale version.
 */
using System;

namespace Microsoft.SPOT.Test.Server.UserLib
{
    public class Person
    {
        public String FirstName;
        public String LastName;
        public String StreetAddress;
        public String City;
        public String State;
        public String Country;
        public String ZipCode;
        public String AreaCode;
        public String PhoneNumber;
        
        public enum Locale { US, CA } ;
        public Locale locale;

        // default constructor
        public Person()
        {
        }


        /// <summary>
        /// Shortcut for the US defaults; Passport's constructor calls it, so every new Passport
        /// starts with the US person.
        /// </summary>
        public static Person CreateDefaultPerson()
        {
            return CreateDefaultPerson(Locale.US);
        }
        public static Person CreateDefaultPerson(Locale loc)
        {
            Person p = new Person();
            // Each case sets all nine text fields and the locale; a Locale value outside US and
            // CA, such as one cast from an integer, matches no case and returns a Person with
            // every text field null and locale at US, the enum's zero value.
            switch (loc)
            {
                case Locale.US:
                    p.LastName = "Spot";
                    p.FirstName = "Tester";
                    p.StreetAddress = "100 Main Street";
                    p.City = "Anytown";
                    p.State = "WA";
                    p.Country = "United States";
                    p.ZipCode = "98000";
                    p.AreaCode = "425";
                    p.PhoneNumber = "555-1212";
                    p.locale = loc;
                    break;
                case Locale.CA:
                    p.LastName = "Spot";
                    p.FirstName = "Tester";
                    p.StreetAddress = "200 Sample Avenue";
                    p.City = "Sampleton";
                    p.State = "Ontario";
                    p.Country = "Canada";
                    p.ZipCode = "A1A 1A1";
                    p.AreaCode = "613";
                    p.PhoneNumber = "555-0100";
                    p.locale = loc;
                    break;
            }
            return p;
        }
    }
}
