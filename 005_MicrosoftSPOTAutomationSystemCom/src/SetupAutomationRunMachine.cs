/*
 * Sets up a lab machine for a test run of a build: finds the build in the task's event args,
 * installs the SDK from the build's drop, runs the installed tests through RunTestsLoader in an
 * AppDomain of their own, stores the results through BuildLogger and uninstalls the SDK again.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.SPOT.Automation.System.Common
{
    internal class SetupAutomationRunMachine
    {
        private static EventLog m_Log = LogFactory.GetLog("Automation Machine Setup");

        /// <summary>
        /// Version of the SDK under test, the setting ProductVersion.
        /// </summary>
        public static string ProductVersion
        {
            get { return ProjectLoader.MainProject.GetEvaluatedProperty("ProductVersion"); }
        }

        /// <summary>
        /// The SDK package in the drop.
        /// </summary>
        private static string SdkMsiPath(BuildEventArgs buildArgs)
        {
            return Path.Combine(buildArgs.DropRoot.FullName, "SDK", "MicroFrameworkSDK.MSI");
        }

        /// <summary>
        /// The nearest BuildEventArgs up the chain of the task's event args, or null.
        /// </summary>
        public BuildEventArgs Init(AutomationTaskArgs taskArgs)
        {
            for (MFEventArgs eventArgs = (taskArgs == null) ? null : taskArgs.EventArgs; eventArgs != null; eventArgs = eventArgs.ParentEventArgs)
            {
                BuildEventArgs buildArgs = eventArgs as BuildEventArgs;
                if (buildArgs != null)
                {
                    LogUtil.WriteInformation(m_Log, "Automation run for build " + buildArgs.BuildNumber + " of " + buildArgs.Branch + " from " + buildArgs.DropRoot);
                    return buildArgs;
                }
            }
            LogUtil.WriteWarning(m_Log, "The task arguments carry no build");
            return null;
        }

        public bool Prep(BuildEventArgs buildArgs)
        {
            int status = InstallUtility.InstallProduct(SdkMsiPath(buildArgs));
            if (status != 0)
            {
                LogUtil.WriteError(m_Log, "Installing " + SdkMsiPath(buildArgs) + " failed with exit code " + status, null);
                return false;
            }
            return true;
        }

        public void RunTests(string transport, string device, string fullDeviceName, BuildEventArgs buildArgs, bool isProfilerRun)
        {
            string flavor = String.IsNullOrEmpty(buildArgs.Flavor) ? BuildLogger._None : buildArgs.Flavor;
            BuildLogger logger = (ProjectLoader.MainProject.GetEvaluatedProperty("ProductionLogger") == "true")
                ? new BuildLogger(buildArgs.BuildNumber, buildArgs.Branch, flavor, "Automation Run", transport)
                : new TestBuildLogger(buildArgs.BuildNumber, buildArgs.Branch, flavor, "Automation Run", transport);
            logger.BuildRequestor = buildArgs.RootEventArgs.EventRequester;

            // RunTests.exe lives in Tests\Tools beside the SDK's tools folder.
            string installRoot = Path.GetDirectoryName(Path.GetDirectoryName(InstallUtility.MFToolsPath));
            string testToolsPath = Path.Combine(installRoot, "Tests", "Tools");

            // The results hold the runner's own objects, loaded here as they come back.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(InstallUtility.LoadComponentAssembly);
            AppDomain domain = AppDomain.CreateDomain("RunTestsDomain");
            AutomationRunDetails run;
            try
            {
                RunTestsLoader loader = (RunTestsLoader)domain.CreateInstanceAndUnwrap(
                    typeof(RunTestsLoader).Assembly.FullName, typeof(RunTestsLoader).FullName);
                run = loader.RunTests(testToolsPath, null, buildArgs, transport, device, fullDeviceName, isProfilerRun, ProductVersion);
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            logger.UpdateResult(run.FailCount == 0 ? Results.Pass : Results.Fail, run.EndTime, run.ResultPath,
                run.PassCount, run.FailCount, run.SkipCount, run.KnownFailureCount, run.TotalTestCases, transport);
            foreach (TestSuite suite in run.TestSuiteList)
            {
                logger.UpdateTestSuite(suite.Name, suite.Location);
                if (isProfilerRun && suite.TestMethodProfilerInfo != null)
                {
                    logger.UpdateTestMethod(suite.Name, suite.LogFile, suite.TestMethodProfilerInfo);
                    logger.UpdateClrProfilerData(suite.Name, suite.LogFile, run.ResultPath);
                }
            }
            if (isProfilerRun)
            {
                logger.RefreshClrProfilerDataTable();
            }
        }

        /// <summary>
        /// Uninstalls the SDK of the build; when dieOnException is false, an error is logged and
        /// reported as false instead of thrown.
        /// </summary>
        public bool UninstallSDKs(BuildEventArgs buildArgs, bool dieOnException)
        {
            try
            {
                return InstallUtility.UninstallProduct(SdkMsiPath(buildArgs)) == 0;
            }
            catch (Exception e)
            {
                LogUtil.WriteError(m_Log, "Uninstalling the SDK failed", e);
                if (dieOnException)
                {
                    throw;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// The lab's power switch, a service at PowerControllerHost:PowerControllerPort that
    /// power-cycles the device when sent RESET.
    /// </summary>
    internal static class MFPowerController
    {
        public static void Reset()
        {
            try
            {
                using (global::System.Net.Sockets.TcpClient client = new global::System.Net.Sockets.TcpClient(
                    ProjectLoader.MainProject.GetEvaluatedProperty("PowerControllerHost"),
                    Int32.Parse(ProjectLoader.MainProject.GetEvaluatedProperty("PowerControllerPort"))))
                using (StreamWriter writer = new StreamWriter(client.GetStream()))
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    writer.WriteLine("RESET");
                    writer.Flush();
                    LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Power controller: " + reader.ReadLine());
                }
            }
            catch (Exception e)
            {
                LogUtil.WriteWarning(LogFactory.GetLog("Automation Machine Setup"), "Unable to reset the device's power: " + e.Message);
            }
        }
    }
}
