/*
 * Runs one porting kit build for a single platform, memory and flavor combination in a given
 * environment, and records its outcome as a BuildEventArgs. Build checks the arguments and writes
 * a log header. It then runs the environment script and msbuild through cmd.exe, waits up to half
 * an hour and sends a BuildEvent to the service controller. The collection later reads Results and
 * HTMLResult, which stay empty until Build has run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.SPOT.Automation.System.Common
{
    class PlatformBuild
    {
        private BuildEventArgs m_EventArgs;

        private String m_Flavor;

        private String m_Memory;

        private String m_Platform;

        private String m_BuildLog = "";

        /// <summary>
        /// STD selects the plain setenv.cmd script; inside this class Environment names this
        /// property, not System.Environment.
        /// </summary>
        private String m_Environment = "STD";

        public void Build(BuildLocation locations)
        {
            // These values are pasted into a cmd.exe command line, so each must be empty or
            // consist only of letters, digits, underscore, dot and hyphen; a space or & is
            // rejected.
            if (!IsSafeArgument(Platform) || !IsSafeArgument(Memory) || !IsSafeArgument(Flavor) || !IsSafeArgument(Environment))
            {
                throw new ArgumentException("Invalid characters in the platform build parameters");
            }

            LogUtil.WriteInformation(PortingKitBuild.Log, "Building Platform: " + Platform + " " + Memory + " " + Flavor);

            // Logs is joined directly to the file name, so it must end with a path separator.
            m_BuildLog = locations.Logs + LogFileName;

            CreateEventArgs(locations);

            String targetCommand = String.Format("msbuild.exe /p:memory={0} /p:flavor={1} /p:platform={2} dotnetmf.proj",
                                                Memory, Flavor, Platform);

            // StreamWriter opens the file for overwrite, so a rerun of the same combination starts
            // a fresh log; the build output is appended after this header.
            StreamWriter log = new StreamWriter(m_BuildLog);
            log.WriteLine("Environment: " + locations.BuildRoot + "\\" + EnvironmentScript);
            log.WriteLine("Executing Build Task: {0}", targetCommand);
            log.Close();


            // The & runs the environment script and then msbuild in the same cmd.exe session, so
            // the variables the script sets reach msbuild; only msbuild's output is redirected
            // with >> into the log.
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", 
                String.Format("/c {0}&call {1} >> \"{2}\"", 
                EnvironmentScript, targetCommand, m_BuildLog));
            startInfo.WorkingDirectory = locations.BuildRoot;

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = false;

            Process p = new Process();
            p.StartInfo = startInfo;
            m_EventArgs.StartTime = DateTime.Now;
            p.Start();

            // wait half hour for the build to complete
            if (!p.WaitForExit(30 * 60 * 1000))
            {
                // The wait is 30 * 60 * 1000 = 1,800,000 ms. No exit within that time stops the
                // build and gives Timeout, exit code 0 gives Pass and any other exit code gives Fail.
                p.Kill();
                m_EventArgs.Result = "Timeout";
            }
            else
            {
                m_EventArgs.Result = (p.ExitCode == 0) ? "Pass" : "Fail";
            }
            m_EventArgs.EndTime = DateTime.Now;
            m_EventArgs.Duration = m_EventArgs.EndTime.Subtract(m_EventArgs.StartTime);
            p.Dispose();

            try
            {
                IServiceControllerFactory.GetServiceController().OnAutomationEvent("BuildEvent", m_EventArgs);
            }
            catch (Exception e)
            {
                LogUtil.WriteWarning(PortingKitBuild.Log, "Unable to send build event to the service controller.\r\n" + e.Message);
            }
        }

        private static bool IsSafeArgument(String value)
        {
            return String.IsNullOrEmpty(value) || Regex.IsMatch(value, @"^[A-Za-z0-9_.\-]+$");
        }

        private void CreateEventArgs(BuildLocation locations)
        {
            m_EventArgs = new BuildEventArgs();
            m_EventArgs.ParentEventArgs = locations.ParentEventArgs;
            m_EventArgs.Branch = locations.ParentEventArgs.Branch;
            m_EventArgs.BuildNumber = locations.ParentEventArgs.BuildNumber;
            m_EventArgs.Description = Platform + " " + Memory +  " " + Environment;
            m_EventArgs.DropRoot = new DirectoryInfo(locations.ShareBuildOutput);
            m_EventArgs.Flavor = Flavor;
            m_EventArgs.Log = new FileInfo(locations.ShareLogs + LogFileName);
        }


        public String LogFileName
        {
            get
            {
                // For example ADS, RAM, Debug and STD give ADS_RAM_Debug_STD.log; the same name is
                // used under both the local and share log folders.
                return String.Format("{0}_{1}_{2}_{3}.log", Platform, Memory, Flavor, Environment);
            }
        }

        public String LogFilePath { get { return m_BuildLog; } }

        public String HTMLResult
        {
            get
            {
                if (m_EventArgs == null)
                {
                    return "";
                }

                // Green only for Pass; Fail and Timeout are shown red. The link points at the
                // share log path set in CreateEventArgs.
                return String.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td><a href={4}><span style=\"color: {5};  text-decoration: underline;\">{6}</span></a></td></tr>\r\n",
                    Platform, Memory, Flavor, Environment,
                    m_EventArgs.Log.FullName,
                    m_EventArgs.Result == "Pass" ? "#009900" : "#990000",
                    m_EventArgs.Result.ToUpper());                
            }
        }

        public BuildEventArgs Results { get { return m_EventArgs; } }

        public String Flavor
        {
            get { return m_Flavor; }
            set { m_Flavor = value; }
        }

        public String Memory
        {
            get { return m_Memory; }
            set { m_Memory = value; }
        }

        public String Platform
        {
            get { return m_Platform; }
            set { m_Platform = value; }
        }

        public String Environment
        {
            get { return m_Environment; }
            set { m_Environment = value; }
        }

        private String EnvironmentScript
        {
            get
            {
                if(String.IsNullOrEmpty(Environment) || Environment == "STD")
                {
                    return "setenv.cmd";
                }
                // For example Environment Normal selects setenv_Normal.cmd.
                return String.Format("setenv_{0}.cmd", Environment);
            }
        }
    }
}
