/*
 * Starts a hardware test pass by logging the porting kit and build being tested and then running the
 * PowerShell script Scenarios\PKTest.PS1 under the porting kit build root. Script errors are logged
 * and never fail the task.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.SPOT.Automation.Powershell;

namespace Microsoft.SPOT.Automation.System.Common
{
    class AutomationRunTaskForHardware : AutomationTask
    {
        #region Private Fields
        /// <summary>
        /// One event log shared by all instances of the task.
        /// </summary>
        private static EventLog taskTestLog = LogFactory.GetLog("Hardware Test Task");
        /// <summary>
        /// Parsed from the task's XML parameters at the start of Execute.
        /// </summary>
        private TaskParameters m_Parameters = null;
        private HardwareTestCollection m_BuildCollection;
        private BuildLocation m_Locations;
        #endregion

        #region AutomationTask Implementation

        /// <summary>
        /// Perform the Automation Task for Hardware Test
        /// </summary>
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            m_BuildCollection = new HardwareTestCollection();
            m_Parameters = new TaskParameters(taskArgs.TaskParameters);
            m_Locations = new BuildLocation(m_Parameters, (BuildEventArgs)taskArgs.EventArgs);

            LogUtil.WriteInformation(taskTestLog, "Testing Porting Kit " + m_Locations.PortingKitName + " Porting Kits from build " + m_Locations.ParentEventArgs.BuildNumber);

            // The scenarios sit in the porting kit build root (C:\PK\ in the lab).
            string path = Path.Combine(m_Locations.Root, "Scenarios", "PKTest.PS1");
            try
            {
                Microsoft.SPOT.Automation.Powershell.PowershellScript.Execute(path);
            }
            catch (Exception e)
            {
                LogUtil.WriteError(taskTestLog, path, e);
            }

            // Returns true even when the script threw, so callers see only whether an error was
            // logged.
            return true;
        }
        #endregion
    }
}
