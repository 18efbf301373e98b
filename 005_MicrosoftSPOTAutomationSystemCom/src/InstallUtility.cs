/*
 * Installs and removes SDK packages through msiexec, reads processor and process width, and
 * flashes a firmware image onto a device through a loader running in a separate application
 * domain. Tool and test-tool folders are read from the registry under a key chosen by product
 * version and kept in static fields. The assembly-resolve handler builds its file paths from those
 * fields as they stand when it runs. PrepAndRunTests refreshes the paths, records the full device
 * name and derives a device id before handing the run to SetupAutomationRunMachine.RunTests. All
 * state is static, so every caller in the process shares the same paths and device name.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Management;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Xml.XPath;
using System.Reflection;
using System.Security.Policy;
using System.IO.Ports;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Runtime.ConstrainedExecution;

using Microsoft.SPOT.Automation.Common;
using Microsoft.SPOT.Automation.Powershell;
using Microsoft.Win32;
using System.Net.Mail;

namespace Microsoft.SPOT.Automation.System.Common
{
    class InstallUtility
    {
        /// <summary>
        /// Install root plus "\tools\", with a trailing backslash, so file names can be appended
        /// directly; most assemblies the resolve handler loads come from here.
        /// </summary>
        private static string m_toolsPath;
        /// <summary>
        /// Install root plus "\Tests\Tools\", with a trailing backslash; RunTests.exe and the
        /// profiler executable are loaded from this folder.
        /// </summary>
        private static string m_testToolsPath;
        /// <summary>
        /// Set alongside m_toolsPath as that folder plus the deploy engine file name.
        /// </summary>
        private static string m_pathToMFDeploy;
        /// <summary>
        /// The device name exactly as passed to PrepAndRunTests, before any com1 substitution;
        /// exposed through DeviceName and empty until the first call.
        /// </summary>
        static string m_actualDeviceName = String.Empty;
        /// <summary>
        /// Version text that selects the registry key; if it is still null when SetMFPaths runs, it
        /// is filled from SetupAutomationRunMachine.ProductVersion.
        /// </summary>
        private static string m_prodVersion;

        /// <summary>
        /// Method to uninstall a specific MSI based Product GUID
        /// </summary>
        /// <param name="productCode">Full Product GUID along with the {} characters</param>
        /// <returns>Exit code of the operation</returns>
        internal static int UninstallProduct(string productCode)
        {
            // An empty extra-argument string makes the command "/x productCode /q " with a
            // trailing space.
            return InstallUtility.UninstallProduct(productCode, "");
        }


        /// <summary>
        /// Method to uninstall a specific MSI based Product GUID
        /// </summary>
        /// <param name="productCode">Full Product GUID along with the {} characters</param>
        /// <param name="extraArguments">Any extra arguments to pass while uninstalling. The actual command that
        /// is run is "msiexec /x productCode /q extraArguments"</param>
        /// <returns>Exit code of the operation</returns>
        internal static int UninstallProduct(string productCode, string extraArguments)
        {
            // The logged text matches the arguments passed to msiexec on the next line, so the log
            // shows the exact command that ran.
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Running msiexec /x " + productCode + " /q " + extraArguments);
            Process uninstallProcess = Process.Start("msiexec.exe", "/x " + productCode + " /q " + extraArguments);
            // Blocks with no timeout until msiexec exits; ExitCode is only available after the
            // exit.
            uninstallProcess.WaitForExit();
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Uninstall process exit code = " + uninstallProcess.ExitCode);
            return uninstallProcess.ExitCode;
        }

        /// <summary>
        /// Method to use when no additional arguments are passed to the MSI
        /// </summary>
        /// <param name="msiPath">Path to the msi (.msi) file</param>
        /// <returns>Exit code of the install process</returns>
        internal static int InstallProduct(string msiPath)
        {
            // The default argument installs every feature of the package.
            return InstallUtility.InstallProduct(msiPath, "addlocal=all");
        }

        /// <summary>
        /// Method to install a package based on MSI.
        /// </summary>
        /// <param name="msiPath">Path to the msi (.msi) file</param>
        /// <param name="extraArguments">Extra arguments to pass to the install process, like the standard addlocal=all</param>
        /// <returns>Exit code of the install process</returns>
        internal static int InstallProduct(string msiPath, string extraArguments)
        {
            // The .msi path itself is started, so on .NET Framework (shell execution by default)
            // the file's associated installer opens it with "/q addlocal=all" or the given
            // arguments.
            Process installProcess = Process.Start(msiPath, "/q" + " " + extraArguments);
            // Waits for the installer so that its exit code can be returned.
            installProcess.WaitForExit();
            return installProcess.ExitCode;
        }

        /// <summary>
        /// Method to determine if we are running on a 64 bit platform. Return result as a bool
        /// </summary>
        internal static bool Is64bitOS()
        {
            // Pointer size is 8 only inside a 64-bit process, so this reports the bitness of the
            // running process.
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Method to get the address width of the CPU
        /// </summary>
        /// <returns>A 32 or 64 depending on whether the CPU used address width is 32 or 64</returns>
        internal static int GetAddressWidth()
        {
            // The WMI query returns one object per processor.
            ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher("root\\CIMV2",
                    "SELECT * FROM Win32_Processor");
            int width = 0;
            // Each processor overwrites width, so the value from the last processor enumerated is
            // returned, and 0 if the query returns none.
            foreach (ManagementObject queryObj in searcher.Get())
            {
                width = Convert.ToInt32 (queryObj["AddressWidth"], CultureInfo.CurrentCulture);
            }
            return width;
        }

        /// <summary>
        /// Method to install an image on the device.
        /// </summary>
        /// <param name="filePath">Path of the file (.hex) to install</param>
        /// <param name="transport">Communication medium, network, usb, serial, etc</param>
        /// <param name="devicePrefix">Friendly name of the device on which the install should be run, like, com1, ethernet etc.</param>
        /// <param name="isProfilerRun">Specifies whether the deployment is for profiler tests.</param>
        internal static string InstallImage(string filePath, string transport, string devicePrefix, string deviceName, bool isProfilerRun, string prodVersion)
        {
            // Any assembly that normal probing in this domain cannot find is handed to
            // LoadComponentAssembly; the handler is removed first, so repeated calls keep a single
            // one.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(InstallUtility.LoadComponentAssembly);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(InstallUtility.LoadComponentAssembly);
            AppDomainSetup setup = new AppDomainSetup();
            // With shadow copying, the new domain loads copies of assemblies, so the files on disk
            // stay replaceable while it runs.
            setup.ShadowCopyFiles = "true";

            Evidence baseEvidence = AppDomain.CurrentDomain.Evidence;
            // The new domain receives a copy of the current domain's evidence.
            Evidence domainEv = new Evidence(baseEvidence);

            AppDomain domain = AppDomain.CreateDomain("MFDeployDomain", domainEv, setup);
            // Creates the loader inside the new domain from its assembly and type names and
            // unwraps the handle for use here.
            MFDeployLoader loader = (MFDeployLoader)domain.CreateInstanceAndUnwrap(
            typeof(MFDeployLoader).Assembly.FullName,
            typeof(MFDeployLoader).FullName);

            try
            {
                // Callers use the returned string as the device name for the following test run.
                string returnString = loader.InstallImage(filePath, transport, devicePrefix, deviceName, isProfilerRun, prodVersion);
                // The domain is unloaded on both paths, which releases the shadow-copied
                // assemblies; on failure the exception is passed on after the unload.
                AppDomain.Unload(domain);
                return returnString;
            }
            catch (Exception e)
            {
                AppDomain.Unload(domain);
                throw e;
            }
        }

        /// <summary>
        /// Method to do common tasks before running the tests
        /// </summary>
        /// <param name="devicePrefix">Friendly name of the device. Example, com1 or ethernet</param>
        /// <param name="transport">Transport used. Example, serial or network or USB</param>
        /// <param name="deviceName">Actual name of the device, something like DeviceName_000xxxxx</param>
        /// <param name="automationRunMachine">An instance of SetupAutomationRunMachine</param>
        /// <param name="listArgs">Build event Args for this run</param>
        /// <param name="isProfilerRun">Specifies whether the test run is for profiler tests. To skip some stuff that is specific to profiler tests</param>
        internal static void PrepAndRunTests(string devicePrefix, string transport, string deviceName, SetupAutomationRunMachine automationRunMachine, BuildEventArgs listArgs, bool isProfilerRun)
        {
            try
            {
                // Reloads the tool paths from the registry so the run uses the folders of the
                // currently installed version.
                InstallUtility.SetMFPaths();

                // Only the USB transport rejects a null name here; on other transports a null name
                // reaches the Split below and fails there, and the catch then logs and rethrows
                // the exception.
                if (transport.ToLower() == "usb" && null == deviceName)
                {
                    throw new ArgumentNullException("Unable to determine the device name");
                }
                else
                {
                    // Keeps the full name before the com1 substitution below, so DeviceName still
                    // returns it afterwards.
                    m_actualDeviceName = deviceName;
                }

                string[] deviceNameSplit = deviceName.Split(new char[] { '_' });
                // The id is the text after the last underscore: "Board_0001234" gives "0001234",
                // and a name with no underscore gives the whole name.
                string deviceId = deviceNameSplit[deviceNameSplit.Length - 1];  //extract out the DeviceId

                if (devicePrefix.ToLower() == "com1")
                {
                    // For the com1 prefix, RunTests receives "com1" as the device name, while
                    // deviceId is still taken from the original name.
                    deviceName = "com1";
                }
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Device used in this run: " + deviceId + " Full device name: " + deviceName);
                automationRunMachine.RunTests(transport, deviceId, deviceName, listArgs, isProfilerRun);
                Thread.Sleep(5000); //time to let logs flush to disk.
            }
            catch (Exception e)
            {
                // Only the message is logged here; the exception itself goes on to the caller.
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "An exception was thrown in PrepAndRunTests: " + e.Message);
                throw e;
            }
        }


        #region Run Profiler

        /// <summary>
        /// Method to load an assembly from a specific path instead of hard-coding it. We can then load this assembly application
        /// domain wide
        /// </summary>
        /// <param name="path">path of the assembly to load</param>
        internal static Assembly LoadAssembly(string path)
        {
            // Copies the file into memory in 1 KB chunks and loads it from the byte array, so the
            // assembly is not tied to its file path and the file is closed on return; a missing
            // file makes File.Open throw.
            Assembly assemblyToReturn = null;
            using (FileStream sourceFile = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    byte[] buffer = new byte[1024];
                    int bytesRead = 0;
                    while ((bytesRead = sourceFile.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memoryStream.Write(buffer, 0, bytesRead);
                    }
                    assemblyToReturn = Assembly.Load(memoryStream.ToArray());
                    memoryStream.Close();
                }
                sourceFile.Close();
            }
            return assemblyToReturn;
        }

        /// <summary>
        /// Write-only; the value is read by the next SetMFPaths call.
        /// </summary>
        internal static string ProductVersion
        {
            set
            {
                m_prodVersion = value;
            }
        }

        /// <summary>
        /// Method to set the m_toolsPath and m_pathToMFDeploy fields to point towards the latest bits installed on the machine
        /// </summary>
        internal static void SetMFPaths()
        {
            RegistryKey installDir = Registry.LocalMachine;
            if (m_prodVersion == null)
            {
                m_prodVersion = SetupAutomationRunMachine.ProductVersion;
            }
            // A 64-bit process names the 32-bit registry view explicitly; a 32-bit process on
            // 64-bit Windows uses the plain path, and the registry redirects it to that view.
            if (Is64bitOS())
            {
                // The key name is "v" plus the version, e.g. version "4.0" gives
                // "...\.NETMicroFramework\v4.0".
                installDir = installDir.OpenSubKey(@"Software\Wow6432Node\Microsoft\.NETMicroFramework\v" + m_prodVersion);
            }
            else
            {
                installDir = installDir.OpenSubKey(@"Software\Microsoft\.NETMicroFramework\v" + m_prodVersion);
            }
            // For an InstallRoot of "D:\SDK", the tools path becomes "D:\SDK\tools\" and the test
            // tools path becomes "D:\SDK\Tests\Tools\".
            m_toolsPath = Path.Combine((string)installDir.GetValue("InstallRoot"), "tools") + Path.DirectorySeparatorChar;
            m_pathToMFDeploy = m_toolsPath + "MFDeployEngine.dll";
            m_testToolsPath = Path.Combine((string)installDir.GetValue("InstallRoot"), "Tests", "Tools") + Path.DirectorySeparatorChar;
            installDir.Close();
        }

        internal static string DeviceName
        {
            get { return m_actualDeviceName; }
        }

        internal static string MFToolsPath
        {
            get
            {
                // Loaded on the first read only; later reads return the cached folder until
                // SetMFPaths runs again.
                if (m_toolsPath == null)
                {
                    SetMFPaths();
                }
                return m_toolsPath;
            }
        }

        /// <summary>
        /// The lookup uses the simple name, which is the text before the first comma:
        /// "MFDeployEngine, Version=..., Culture=neutral" gives "MFDeployEngine".
        /// </summary>
        public static Assembly LoadComponentAssembly(object sender, ResolveEventArgs args)
        {
            string[] parts = args.Name.Split(',');
            if (parts.Length > 0)
            {
                switch (parts[0])
                {
                    case "Microsoft.SPOT.Debugger":
                        return LoadAssembly(m_toolsPath + "Microsoft.SPOT.Debugger.dll");
                    case "Microsoft.SPOT.Debugger.CorDebug":
                        return LoadAssembly(m_toolsPath + "Microsoft.SPOT.Debugger.CorDebug.dll");
                    case "MFDeployEngine":
                        return LoadAssembly(m_toolsPath + "MFDeployEngine.dll");
                    case "MFProfiler":
                        return LoadAssembly(m_testToolsPath + "\\MFProfiler.exe");
                    case "Microsoft.SPOT.Tasks":
                        return LoadAssembly(m_toolsPath + "Microsoft.SPOT.Tasks.dll");
                    case "RunTests":
                        LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Loading RunTests.exe from " + m_testToolsPath + "RunTests.exe");
                        return LoadAssembly(m_testToolsPath + "RunTests.exe");

                }
            }
            // A null result for any other name lets the runtime report its usual load failure.
            return null;
        }

        #endregion Run Profiler
    }
}
