/*
 * Carries the build's drop folder and build number itself, and passes every other build field
 * through to a wrapped BuildInfo. The properties convert between the plain values kept in
 * BuildInfo and the richer types callers use: DirectoryInfo, FileInfo, TimeSpan and the parsed
 * result. The parameterless constructor creates an empty BuildInfo. The three-argument one keeps
 * the instance it is given, and GetBuildInfo hands back that same m_Build, so anything set through
 * these properties shows up there.
 */
using System;
using System.IO;
using Microsoft.SPOT.Automation.Build.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Type used by the DropBuildCompletedEvent to pass to the SvcHandler by the Build
    /// step and also used as parameter type, while requesting an AutomationRun, by 
    /// the SetupAutomationRunMachine class
    /// </summary>
    [Serializable]
    public class BuildEventArgs : MFEventArgs
    {
        public String m_DropRoot;
        public Int32 m_BuildNumber;
        /// <summary>
        /// Stores every build field except the drop root and build number, and all forwarding
        /// properties read and write it.
        /// </summary>
        BuildInfo m_Build;

        public BuildEventArgs()
        {
            m_Build = new BuildInfo();
        }

        public BuildEventArgs(BuildInfo info, String drop, Int32 buildNumber)
        {
            m_Build = info;
            m_DropRoot = drop;
            m_BuildNumber = buildNumber;
        }

        public String Branch
        {
            get
            {
                return m_Build.Branch;
            }
            set
            {
                m_Build.Branch = value;
            }
        }

        public String Flavor
        {
            get
            {
                return m_Build.Flavor;
            }
            set
            {
                m_Build.Flavor = value;
            }
        }

        /// <summary>
        /// The getter builds a new DirectoryInfo from the stored string on each call. The setter
        /// keeps FullName, so a relative folder is stored as an absolute path against the current
        /// directory.
        /// </summary>
        public DirectoryInfo DropRoot
        {
            get
            {
                return new DirectoryInfo(m_DropRoot);
            }
            set
            {
                m_DropRoot = value.FullName;
            }
        }

        public Int32 BuildNumber
        {
            get
            {
                return m_BuildNumber;
            }
            set
            {
                m_BuildNumber = value;
            }
        }

        public String Description
        {
            get
            {
                return m_Build.Description;
            }
            set
            {
                m_Build.Description = value;
            }
        }

        public String Command
        {
            get
            {
                return m_Build.Cmd;
            }
            set
            {
                m_Build.Cmd = value;
            }
        }

        /// <summary>
        /// The result round-trips through text: the getter returns the ToString form, and the
        /// setter turns text back into BuildInfo's own type through ParseResult.
        /// </summary>
        public String Result
        {
            get
            {
                return m_Build.Result.ToString();
            }
            set
            {
                m_Build.Result = m_Build.ParseResult(value);
            }
        }

        public FileInfo Log
        {
            get
            {
                return new FileInfo(m_Build.Log);
            }
            set
            {
                m_Build.Log = value.FullName;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return m_Build.StartTime;
            }
            set
            {
                m_Build.StartTime = value;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return m_Build.EndTime;
            }
            set
            {
                m_Build.EndTime = value;
            }
        }

        /// <summary>
        /// The duration is kept as text. The setter writes the TimeSpan's ToString form, for
        /// example "01:30:00", and the getter reads it back with TimeSpan.Parse, giving 1 hour 30
        /// minutes. Text that TimeSpan.Parse cannot read throws when the getter runs.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return TimeSpan.Parse(m_Build.Duration);
            }
            set
            {
                m_Build.Duration = value.ToString();
            }
        }

        public BuildInfo GetBuildInfo()
        {
            return m_Build;
        }
    }
}
