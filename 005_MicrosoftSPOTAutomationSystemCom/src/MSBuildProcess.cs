/*
 * Runs an MSBuild project through cmd.exe. The branch's setenv.cmd runs first, then the build
 * engine is called with the project, each stored /p property, AUTOMATED_BUILD=TRUE and an optional
 * /t target. Standard output and error are read asynchronously, line by line, into two
 * StringBuilders, and Build returns the process exit code. WorkingDirectory, Branch and Project
 * must be set before Build. Properties build up across calls, because the dictionary is never
 * cleared.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Microsoft.SPOT.Automation.System.Common
{   
    /// <summary>
    /// This class is used to expose the executing of the "msbuild" functionality
    /// by exposing process and also to provide the ability to get process outputs.
    /// </summary>
    public class MSBuildProcess
    {
        private Process m_Process = new Process();
        /// <summary>
        /// Filled by AddProperty. Dictionary.Add throws ArgumentException on a duplicate name, so
        /// each property can be added only once per instance.
        /// </summary>
        private Dictionary<String, String> m_Properties = new Dictionary<String, String>();
        private StringBuilder m_standardOut = new StringBuilder();
        private StringBuilder m_standardError = new StringBuilder();
 
        private String m_Project;
        private String m_Target;
        private String m_WorkingDirectory;
        private String m_TargetVS;
        private String m_Branch;

        public Process Process
        {
            get { return m_Process; }
        }

        public String Project
        {
            get
            {
                return m_Project;
            }
            set
            {
                m_Project = value;
            }
        }

        public String Target
        {
            get
            {
                return m_Target;
            }
            set
            {
                m_Target = value;
            }
        }

        public String Branch
        {
            get
            {
                return m_Branch;
            }
            set
            {
                m_Branch = value;
            }
        }

        public String TargetVisualStudio
        {
            get { return m_TargetVS; }
            set
            {
                // Any value other than the three listed is stored as "2010": "2012" or null both
                // become "2010".
                if (value != "2005" && value != "2008" && value != "2010")
                {
                    m_TargetVS = "2010";
                }
                else
                {
                    m_TargetVS = value;
                }
            }
        }

        public void AddProperty(String name, String value)
        {
            m_Properties.Add(name, value);
        }

        public Dictionary<String, String> Properties
        {
            get { return m_Properties; }
        }

        public String WorkingDirectory
        {
            get
            {
                return m_WorkingDirectory;
            }
            set
            {
                m_WorkingDirectory = value;
            }
        }

        public StringBuilder StandardError
        {
            get
            {
                return m_standardError;
            }
        }

        public StringBuilder StandardOutput
        {
            get
            {
                return m_standardOut;
            }
        }

        public int Build()
        {
            string compilerEnvironment = "";
            if (m_TargetVS != null)
            {
                compilerEnvironment = string.Format("\"{0}\"&&", (m_TargetVS == "2010") ? 
                    ProjectLoader.MainProject.GetEvaluatedProperty("VCVarsAllBat2010") : (m_TargetVS == "2008") ? 
                    ProjectLoader.MainProject.GetEvaluatedProperty("VCVarsAllBat2008") : 
                    ProjectLoader.MainProject.GetEvaluatedProperty("VCVarsAllBat"));
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe");

            // The setenv.cmd script is taken from the branch folder below the working directory
            String cmdDir = Path.Combine(m_WorkingDirectory, m_Branch);
            // The result looks like "/c D:\src\main\setenv.cmd&call <engine> /nologo x.proj", with the
            // quoted compiler environment script and "&&" in front once TargetVisualStudio is set.
            // With "&", the call runs after setenv in the same cmd session, so it sees the
            // environment setenv set, whatever setenv returned. No other path is quoted, so none
            // may contain spaces.
            String arg = String.Format("/c {0}{1}&call {2} /nologo {3}", compilerEnvironment, Path.Combine(cmdDir, "setenv.cmd"), ProjectLoader.EnginePath, m_Project);

            foreach (KeyValuePair<String, String> property in m_Properties)
            {
                // Each pair adds one switch: Flavor=debug gives " /p:Flavor=debug".
                arg += String.Format(" /p:{0}={1}", property.Key, property.Value);
            }

            arg += " /p:AUTOMATED_BUILD=TRUE";

            if (!String.IsNullOrEmpty(m_Target))
            {
                arg += String.Format(" /t:{0}", m_Target);
            }

            startInfo.Arguments = arg;

            if (!String.IsNullOrEmpty(m_WorkingDirectory))
            {
                startInfo.WorkingDirectory = m_WorkingDirectory;
            }

            startInfo.CreateNoWindow = false;
            // Turning off shell execute is required for standard output and error to be
            // redirected.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            m_Process.StartInfo = startInfo;

            DataReceivedEventHandler outputHandler = new DataReceivedEventHandler(process_OutputDataReceived);
            DataReceivedEventHandler errHandler = new DataReceivedEventHandler(process_ErrorDataReceived);

            // clear out the output buffer
            m_standardOut = new StringBuilder();
            m_standardError = new StringBuilder();    

            m_Process.OutputDataReceived += outputHandler;
            m_Process.ErrorDataReceived += errHandler; 
            // The handlers are attached before Start, and the asynchronous reads can begin only
            // after Start.
            m_Process.Start();
            
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();

            // Has no timeout, so it blocks until the process exits and its redirected output has
            // been fully read.
            m_Process.WaitForExit();

            m_Process.CancelOutputRead();
            m_Process.CancelErrorRead();

            m_Process.OutputDataReceived -= outputHandler;
            m_Process.ErrorDataReceived -= errHandler;

            // Read before the instance is replaced below.
            int exitCode = m_Process.ExitCode;

            // blow out the existing process instance and make a new one
            // There was a problem where subsequent runs would fail, possibly due
            // to the process object reporting that it was still running even thought it had exited
            m_Process.Dispose();
            m_Process = new Process();

            return exitCode;
        }

        void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // An empty line is dropped, and null marks the end of the stream. Every kept line gets
            // "\r\n" added.
            if (!String.IsNullOrEmpty(e.Data))
            {
                m_standardError.Append(e.Data + "\r\n");
            }
        }

        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Same handling as standard error: empty lines and the closing null are skipped.
            if (!String.IsNullOrEmpty(e.Data))
            {        
                m_standardOut.Append(e.Data + "\r\n");
            }
        }
    }
}
