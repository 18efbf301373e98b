/*
 * Builds and sends an HTML email that summarises hardware test results. HTMLResult formats one
 * table row per test configuration with a colour-coded result link. SendResults wraps the rows in
 * a page with a header and overall result, then mails it over SMTP using the current process's
 * network credentials.
 */
using System;
using System.IO;
using System.Data.Linq;
using System.Data.SqlTypes;
using System.Data.Sql;
using System.Data.Common;
using System.Net.Mail;
using System.Net;

namespace Microsoft.SPOT.Automation.System.Common
{
    internal class HardwareTestCollection
    {
			
        #region Construction

        public HardwareTestCollection()
        {

        }

        #endregion

        /// <summary>
        /// Locations structure containing URL for storing Test Package, processing PS1 scripts
        /// </summary>
        public static BuildLocation GetLocations()
        {
            return null;
        }

        #region Email

        /// <summary>
        /// Formats one table row with the platform, memory, flavour and environment cells, followed
        /// by a link to FullName that shows the result in upper case.
        /// </summary>
        public static string HTMLResult(string Platform, string Memory, string Flavor, string Environment, 
            string FullName, string Result)
        {
            string Format = "<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>" +
                "<a href={4}><span style=\"color: {5};  text-decoration: underline;\">{6}</span></a></td></tr>" + "\r\n";

            // Only a result of exactly "PASS", ignoring case, is shown in green (#009900), and
            // everything else in red (#990000). For example, "TestPass" becomes "TESTPASS", which
            // does not equal "PASS", so it is shown in red.
            string resultColor = Result.ToUpper() == "PASS" ? "#009900" : "#990000";

            string ret = string.Format(Format, Platform, Memory, Flavor, Environment, FullName, resultColor, Result.ToUpper());

            return ret;
        }

        /// <summary>
        /// Builds the summary page from fixed header values and a single sample row, then sends it.
        /// The info argument is not read, and an SMTP failure propagates to the caller.
        /// </summary>
        public static void SendResults(EmailInfo info)
        {
            StringWriter html = new StringWriter();
            html.WriteLine("<html><body><span style=\"font-family: Tahoma\">");
            html.WriteLine("<strong>BRANCH_BRANCH</strong><br />");
            html.WriteLine("Build <a href=\"{0}\">{1}</a><br />",
                    "HERE_HERE", 11111);
            html.WriteLine("Overall&nbsp;Result&nbsp;-&nbsp;<span style=\"font-size: 14pt; color: {0}\">{1}</span><br /><br />", "#009900", "TESTPASS");
            html.WriteLine("<table border=\"2\" style=\"width: 580px\">");
            html.WriteLine("<tr><strong><td style=\"width: 220px\">Platform</td><td style=\"width: 150px\">Memory</td><td style=\"width: 150px\">Flavor</td><td style=\"width: 150px\">Environment</td><td style=\"width: 130px\">Result</td></strong></tr>");
            html.Write(HTMLResult("PlatformA", "MemoryX", "FlavorY", "EnvA", "FullName0", "TestPass"));



            html.WriteLine("</table></span></body></html>");

            // The subject line is formatted here, but the message below uses a fixed subject
            // instead.
            string message = string.Format("BUILDMAIL: Hardware Test ({0}, {1}) - {2}", "HERE_HERE", 11111, "TESTPASS");

            using (SmtpClient sc = new SmtpClient("smtphost"))
            using (MailMessage msg = new MailMessage("lab.sender@mail.example", "test.owner@mail.example", "HardwareTestPass", html.GetStringBuilder().ToString()))
            {
                msg.IsBodyHtml = true;
                // Authenticates to the SMTP host as the account the process runs under.
                sc.Credentials = CredentialCache.DefaultNetworkCredentials;
                sc.Send(msg);
            }
        }

        #endregion
    }
}
