/*
 * Builds per-build local and share paths from task parameters and build event arguments, uses them
 * to install or uninstall the porting kit package, and reads e-mail settings from an XML node.
 * BuildLocation comes first: its constructor creates the root and build-number folders, and every
 * other path is derived from them by string concatenation. PKInstaller takes a BuildLocation and
 * fixes its installer arguments at construction. When an install or uninstall returns a positive
 * status, it logs the error and mails CommonProperties.FailResultEmail. EmailInfo stands apart
 * from both and only parses three attributes.
 */
using System;
using System.IO;
using System.Xml;
using System.Net.Mail;
using System.Net;
using Microsoft.SPOT.Automation.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Paths are concatenations ending in the directory separator; Root and the Share parameter
    /// end in one too. For example, Root "D:\PK\" and build number "1234" give
    /// "D:\PK\1234\" and an install folder "D:\PK\1234\Install\".
    /// </summary>
    class BuildLocation
    {
        private TaskParameters m_Params;
        private BuildEventArgs m_Args;

        public BuildLocation(TaskParameters parameters, BuildEventArgs args)
        {
            m_Params = parameters;
            m_Args = args;

            // A root that cannot be created is fatal: the error is logged and rethrown, so no
            // BuildLocation is returned.
            try
            {
                if (!Directory.Exists(this.Root))
                {
                    Directory.CreateDirectory(this.Root);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteError(PortingKitBuild.Log, "Exception creating Build Root Directory \"" + this.Root + "\" for the first time", ex);
                throw ex;
            }

            // Failure to create the build-number folder is only logged and construction still
            // succeeds, so a caller can hold an object whose BuildNumberDirectory does not exist.
            try
            {
                if (!Directory.Exists(this.BuildNumberDirectory))
                {
                    Directory.CreateDirectory(this.BuildNumberDirectory);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteError(PortingKitBuild.Log, "Exception creating Build Number Directory \"" + this.BuildNumberDirectory + "\"", ex);
            }
        }

        public BuildEventArgs ParentEventArgs
        {
            get
            {
                return this.m_Args;
            }
        }

        public string Root
        {
            get
            {
                return this.m_Params.Root;
            }
        }

        public string Share
        {
            get
            {
                // Builds a UNC path on this machine. With MachineName "LAB1" and Share "Drops\" it
                // yields "\\LAB1\Drops\", and the build number is appended to that; a rooted
                // Share is used as it is.
                return Path.Combine("\\\\" + Environment.MachineName, this.m_Params.Share);
            }
        }

        public string BuildNumberDirectory
        {
            get
            {
                return (this.Root + this.m_Args.BuildNumber + Path.DirectorySeparatorChar);
            }
        }

        public string InstallDirectory
        {
            get
            {
                return (this.BuildNumberDirectory + "Install" + Path.DirectorySeparatorChar);
            }
        }

        public string ShareBuildNumberDirectory
        {
            get
            {
                return (this.Share + this.m_Args.BuildNumber + Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// Same value as InstallDirectory, so BuildOutput and Logs sit beneath the folder the
        /// package is installed into.
        /// </summary>
        public string BuildRoot
        {
            get
            {
                return this.InstallDirectory;
            }

        }

        public string ShareBuildRoot
        {
            get
            {
                return (this.ShareBuildNumberDirectory + "Install" + Path.DirectorySeparatorChar);
            }
        }

        public string BuildOutput
        {
            get
            {
                return (this.BuildRoot + "BuildOutput" + Path.DirectorySeparatorChar);
            }
        }

        public string ShareBuildOutput
        {
            get
            {
                return (this.ShareBuildRoot + "BuildOutput" + Path.DirectorySeparatorChar);
            }
        }

        public string Logs
        {
            get
            {
                return (this.BuildOutput + "Logs" + Path.DirectorySeparatorChar);
            }
        }

        public string ShareLogs
        {
            get
            {
                return (this.ShareBuildOutput + "Logs" + Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// Prefers the copy under the PKProduct subfolder of the branch's porting-kit drop. If that
        /// file is missing, it falls back to the branch folder itself without checking that the
        /// fallback exists. Every read of this property touches the file system.
        /// </summary>
        public string RemotePortingKitMsiPath
        {
            get {
                String path = Path.Combine(this.m_Args.DropRoot.FullName, this.m_Args.Branch + "_PortingKits", "PKProduct", this.PortingKitMsiFileName);
                if (!File.Exists(path))
                {
                    path = Path.Combine(this.m_Args.DropRoot.FullName, this.m_Args.Branch + "_PortingKits", this.PortingKitMsiFileName);
                }
                return path;
            }
        }

        public string LocalPortingKitMsiPath
        {
            get
            {
                return (this.BuildNumberDirectory + this.PortingKitMsiFileName);
            }
        }

        public string LocalPortingKitMsiInstallLogPath
        {
            get
            {
                return (this.BuildNumberDirectory + "MfPkInstall.log");
            }
        }

        public string LocalPortingKitMsiUninstallLogPath
        {
            get
            {
                return (this.BuildNumberDirectory + "MfPkUninstall.log");
            }
        }

        /// <summary>
        /// Share-side counterparts of the local log paths: the same file names under the shared
        /// build-number folder, which DoInstall cites in its failure message.
        /// </summary>
        public string SharePortingKitMsiInstallLogPath
        {
            get
            {
                return (this.ShareBuildNumberDirectory + "MfPkInstall.log");
            }
        }

        public string SharePortingKitMsiUninstallLogPath
        {
            get
            {
                return (this.ShareBuildNumberDirectory + "MfPkUninstall.log");
            }
        }

        public string PortingKitMsiFileName
        {
            get
            {
                return "MicroFrameworkPK.MSI";
            }
        }

        public string PortingKitName
        {
            get
            {
                return this.m_Params.Name;
            }
        }
    }

    /// <summary>
    /// Runs the installer against LocalPortingKitMsiPath, so the MSI must already be copied there
    /// before Install or Uninstall is called.
    /// </summary>
    class PKInstaller
    {
        private string m_InstallArgs;
        private string m_UninstallArgs;
        private BuildLocation m_Locations;
        /// <summary>
        /// Bundles what differs between install and uninstall (message verbs, the share log path to
        /// report, the argument string and the call to make), so that DoInstall serves both.
        /// </summary>
        private class InstallerInfo
        {
            public string LowerCaseVerb { get; set; }
            public string UpperCaseVerb { get; set; }
            public string LogPath { get; set; }
            public string InstallerArgs { get; set; }
            public MsiInstallMethod Method { get; set; }
        }

        /// <summary>
        /// Signature the InstallUtility methods must match: product path and argument string in,
        /// integer status out.
        /// </summary>
        private delegate Int32 MsiInstallMethod(string product, string args);

        public PKInstaller(BuildLocation locations)
        {
            this.m_Locations = locations;

            // Fixed once from the location paths: the install log goes to the local build-number
            // folder, and the product is installed into InstallDirectory with ADDLOCAL=ALL.
            this.m_InstallArgs = String.Format("/lvx \"{0}\" ADDLOCAL=ALL INSTALLDIR=\"{1}\" PIDKEY=XXXXX-XXXXX-XXXXX-XXXXX-XXXXX", m_Locations.LocalPortingKitMsiInstallLogPath, m_Locations.InstallDirectory);
            this.m_UninstallArgs = "/lvx \"" + m_Locations.LocalPortingKitMsiUninstallLogPath + "\"";
        }

        public bool Install()
        {
            return DoInstall(new InstallerInfo { InstallerArgs = this.m_InstallArgs, LogPath = this.m_Locations.SharePortingKitMsiInstallLogPath, LowerCaseVerb = "install", UpperCaseVerb = "Install", Method = InstallUtility.InstallProduct});
        }

        public bool Uninstall()
        {
            return DoInstall(new InstallerInfo { InstallerArgs = this.m_UninstallArgs, LogPath = this.m_Locations.SharePortingKitMsiUninstallLogPath, LowerCaseVerb = "uninstall", UpperCaseVerb = "Uninstall", Method = InstallUtility.UninstallProduct});
        }

        /// <summary>
        /// Only status values above zero count as failure; zero and negative values return true. On
        /// failure the error is logged, a plain-text mail is sent, and false is returned.
        /// </summary>
        private bool DoInstall(InstallerInfo info)
        {
            Int32 nStatus = info.Method(this.m_Locations.LocalPortingKitMsiPath, info.InstallerArgs);

            if (nStatus > 0)
            {
                String message = String.Format("Porting Kit {2} failed with error code {0}.\r\nSee msi log at {1}", nStatus, info.LogPath, info.LowerCaseVerb);
                LogUtil.WriteError(PortingKitBuild.Log, message, null);

                // The mail uses the current user's default network credentials and a sender
                // address built from the user name.
                SmtpClient client = new SmtpClient("smtphost");
                MailMessage mail = new MailMessage(Environment.UserName + "@buildlab.example",
                    CommonProperties.FailResultEmail, String.Format("Porting Kit {1} on {0} FAILED", Environment.MachineName, info.UpperCaseVerb), message);
                mail.IsBodyHtml = false;
                client.Credentials = CredentialCache.DefaultNetworkCredentials;
                // Up to five send attempts are made. The first success ends the loop, and only the
                // first exception is logged. The result stays false even if every attempt fails.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        client.Send(mail);
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (i == 0)
                        {
                            LogUtil.WriteError(PortingKitBuild.Log, "Exception sending email", ex);
                        }
                    }
                }

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// A null node leaves Enabled false and To and From null rather than failing.
    /// </summary>
    class EmailInfo
    {
        private bool m_Enabled;
        private string m_To;
        private string m_From;

        public EmailInfo(XmlNode emailNode)
        {
            if (null == emailNode)
            {
                return;
            }

            // A missing attribute, or a Send value that bool.Parse rejects (such as "yes"), is
            // logged and rethrown, so construction fails.
            try
            {
                this.m_Enabled = bool.Parse(emailNode.Attributes["Send"].Value);
                this.m_From = emailNode.Attributes["From"].Value;
                this.m_To = emailNode.Attributes["To"].Value;
            }
            catch (Exception ex)
            {
                LogUtil.WriteError(PortingKitBuild.Log, "Exception parsing Email node in TaskParameters XML", ex);
                throw ex;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.m_Enabled;
            }
        }

        public string To
        {
            get
            {
                return this.m_To;
            }
        }

        public string From
        {
            get
            {
                return this.m_From;
            }
        }
    }
}
