/*
 * Loads the machine's settings, an MSBuild project, once per process. The file is named by the
 * AutomationSettings variable, else Automation.settings.xml beside this assembly; each property in
 * it can be overridden by an environment variable of the same name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Build.BuildEngine;

namespace Microsoft.SPOT.Automation.System.Common
{
    public static class ProjectLoader
    {
        private static Project m_MainProject;

        public static Project MainProject
        {
            get
            {
                if (m_MainProject == null)
                {
                    String path = global::System.Environment.GetEnvironmentVariable("AutomationSettings");
                    if (String.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ProjectLoader).Assembly.CodeBase).LocalPath), "Automation.settings.xml");
                    }
                    Project project = new Project(new Engine());
                    project.Load(path);
                    m_MainProject = project;
                }
                return m_MainProject;
            }
        }

        /// <summary>
        /// The build engine of the running framework (xbuild under Mono).
        /// </summary>
        public static String EnginePath
        {
            get { return Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "xbuild.exe"); }
        }
    }
}
