/*
 * Task that installs a porting kit from a build's remote drop, builds every requested platform
 * with it, optionally mails the results and uninstalls the kit. Execute parses the XML parameters
 * into TaskParameters and derives paths through BuildLocation. It copies the MSI and its CAB files
 * locally and hands the build list to PlatformBuildCollection. The static log is shared with
 * PlatformBuild and TaskParameters.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;

using Microsoft.SPOT.Automation.Build.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    class PortingKitBuild : AutomationTask 
    {
        private TaskParameters m_Parameters;

        private BuildLocation m_Locations;

        private PlatformBuildCollection m_BuildCollection;

        private static EventLog m_Log = LogFactory.GetLog("Porting Kit Build Task");

        public static EventLog Log { get { return m_Log; } }

		/// <summary>
		/// Executes PortingKit build with provided parameters, logs results appropriately
		/// </summary>
		/// <param name="taskArgs">Task arguments</param>
		/// <returns>true if sucessful</returns>
        public bool Execute(AutomationTaskArgs taskArgs)
        {
            bool success = true;

            m_Parameters = new TaskParameters(taskArgs.TaskParameters);
            // The event args must be BuildEventArgs; any other type fails this cast.
            m_Locations = new BuildLocation(m_Parameters, (BuildEventArgs)taskArgs.EventArgs);

            LogUtil.WriteInformation(Log, "Building " + m_Locations.PortingKitName + " Porting Kits from build " + m_Locations.ParentEventArgs.BuildNumber);

            //Copy PortingKit msi
            File.Copy(m_Locations.RemotePortingKitMsiPath, m_Locations.LocalPortingKitMsiPath);

            //Copy PortingKit cab files
            String[] cabFiles = Directory.GetFiles(Path.GetDirectoryName(m_Locations.RemotePortingKitMsiPath),
                                                   "*.CAB",
                                                   SearchOption.TopDirectoryOnly);
            // Each top-level CAB beside the remote MSI is copied into the local MSI folder;
            // File.Copy without overwrite throws if a file of that name is already there.
            foreach (String remoteCabFile in cabFiles)
            {
                String cabFileName = Path.GetFileName(remoteCabFile);
                String localPortingKitMsiDirectory = Path.GetDirectoryName(m_Locations.LocalPortingKitMsiPath);
                String localCabFile = Path.Combine(localPortingKitMsiDirectory, cabFileName);
                File.Copy(remoteCabFile, localCabFile);
            }

            PKInstaller installer = new PKInstaller(m_Locations);
            if (!installer.Install())
            {
                // A failed install returns before anything is built, and nothing is uninstalled.
                return false;
            }

            try
            {
                m_BuildCollection = new PlatformBuildCollection(m_Parameters.Builds);

                Directory.CreateDirectory(m_Locations.Logs);

                m_BuildCollection.Build(m_Locations);

                if (m_Parameters.EmailInfo.Enabled)
                {
                    m_BuildCollection.SendResults(m_Parameters.EmailInfo);
                }
            }

            finally
            {
                // Runs even when a build or the mail throws, so the kit is removed before the
                // exception propagates.
                if (!installer.Uninstall())
                {
                    success = false;
                }
            }

            // Only a failed uninstall makes this false; failing platform builds are recorded in
            // the results and mail, not in this value.
            return success;
        }
    }
}
