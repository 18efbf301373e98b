/*
 * Runs a list of PlatformBuild entries one after another and tracks the whole run in a
 * BuildInfoCollection, saved as an XML results file on the share, plus a BuildLogger record. The
 * file is rewritten before the first build, after every build and at the end, so it shows progress
 * while the run goes on. SendResults turns the finished run into an HTML mail and needs Build to
 * have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.SPOT.Automation.Build.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    class PlatformBuildCollection
    {
        private BuildInfoCollection m_Collection;

        private List<PlatformBuild> m_Builds = new List<PlatformBuild>();

        public PlatformBuildCollection(List<PlatformBuild> list)
        {
            // The given list replaces the default empty list, so this collection and
            // TaskParameters.Builds share the same list.
            m_Builds = list;
        }

        public void Build(BuildLocation locations)
        {
            m_Collection = new BuildInfoCollection();

            m_Collection.Branch = locations.ParentEventArgs.Branch;
            m_Collection.BuildNumber = locations.ParentEventArgs.BuildNumber;
            m_Collection.Drop = locations.ShareBuildOutput;
            // For example branch main gives ShareBuildOutput + BuildResults.main.xml.
            m_Collection.Path = locations.ShareBuildOutput + String.Format(@"BuildResults.{0}.xml", locations.ParentEventArgs.Branch);
            // The run starts as Pass and NotComplete; any non-passing build later turns the result
            // into Errors.
            m_Collection.Result = BuildResult.Pass;
            m_Collection.StartTime = DateTime.Now;
            m_Collection.Status = BuildInfoCollectionStatus.NotComplete;
            m_Collection.Builds = new BuildInfo[m_Builds.Count];
            BuildResultsFactory.SaveLog(m_Collection, m_Collection.Path);

            BuildLogger buildLogger;
            // The property must equal exactly true, in lower case, to use the production logger;
            // anything else uses TestBuildLogger.
            if (ProjectLoader.MainProject.GetEvaluatedProperty("ProductionLogger") == "true")
            {
                buildLogger = new BuildLogger(locations.ParentEventArgs.BuildNumber, locations.ParentEventArgs.Branch, "Porting Kit Build");
            }
            else
            {
                buildLogger = new TestBuildLogger(locations.ParentEventArgs.BuildNumber, locations.ParentEventArgs.Branch, "Porting Kit Build");
            }
            buildLogger.Link = m_Collection.Path;
            buildLogger.UpdateResult();

            int idx = 0;

            foreach (PlatformBuild build in m_Builds)
            {
                build.Build(locations);
                // Results is only set by Build, so it must be read after Build; slots fill in list
                // order.
                m_Collection.Builds[idx++] = build.Results.GetBuildInfo();
                // Timeout counts as a failure just like Fail, since only Pass counts toward
                // PassCount.
                if (!build.Results.Result.Equals("Pass"))
                {
                    m_Collection.Result = BuildResult.Errors;
                    buildLogger.Result = Results.Fail;
                    buildLogger.FailCount++;
                }
                else
                {
                    buildLogger.PassCount++;
                }
                BuildResultsFactory.SaveLog(m_Collection, m_Collection.Path);
                buildLogger.UpdateResult();
            }

            m_Collection.EndTime = DateTime.Now;
            m_Collection.Duration = m_Collection.EndTime.Subtract(m_Collection.StartTime).ToString();
            m_Collection.Status = BuildInfoCollectionStatus.Complete;
            BuildResultsFactory.SaveLog(m_Collection, m_Collection.Path);
            // A run with no failures, including an empty list, ends with Pass; otherwise the Fail
            // result set during the loop stands.
            if (buildLogger.FailCount == 0)
            {
                buildLogger.UpdateResult(Results.Pass);
            }
        }

        public void SendResults(EmailInfo info)
        {
            StringWriter writer = new StringWriter();
            writer.WriteLine("<html><body><span style=\"font-family: Tahoma\">");
            // The branch, build number and drop come from the run, so a run without builds is
            // mailed too.
            writer.WriteLine("<strong>" + m_Collection.Branch.ToUpper() + "</strong><br />");
            writer.WriteLine("Build <a href=\"{0}\">{1}</a><br />", 
                              m_Collection.Drop, 
                              m_Collection.BuildNumber);                             
            // The overall result is green only for Pass, red for Errors.
            writer.WriteLine("Overall&nbsp;Result&nbsp;-&nbsp;<span style=\"font-size: 14pt; color: {0}\">{1}</span><br /><br />",
                              m_Collection.Result == BuildResult.Pass ? "#009900" : "#990000",
                              m_Collection.Result);
            writer.WriteLine("<table border=\"2\" style=\"width: 580px\">");
            writer.WriteLine("<tr><strong><td style=\"width: 220px\">Platform</td><td style=\"width: 150px\">Memory</td><td style=\"width: 150px\">Flavor</td><td style=\"width: 150px\">Environment</td><td style=\"width: 130px\">Result</td></strong></tr>");

            foreach (PlatformBuild build in m_Builds)
            {
                writer.Write(build.HTMLResult);
            }
            writer.WriteLine("</table></span></body></html>");

            String subject = String.Format("BUILDMAIL: Porting Kit Build ({0}, {1}) - {2}",
                                             m_Collection.Branch.ToUpper(),
                                             m_Collection.BuildNumber,
                                             m_Collection.Result);

            // Mail goes through the SMTP host named smtphost, using the network credentials of the
            // account running the process.
            global::System.Net.Mail.SmtpClient client = new global::System.Net.Mail.SmtpClient("smtphost");
            global::System.Net.Mail.MailMessage msg = new global::System.Net.Mail.MailMessage(info.From,
                                                                               info.To,
                                                                               subject,
                                                                               writer.GetStringBuilder().ToString());

            msg.IsBodyHtml = true;

            client.Credentials = global::System.Net.CredentialCache.DefaultNetworkCredentials;
            client.Send(msg);
        }
    }
}
