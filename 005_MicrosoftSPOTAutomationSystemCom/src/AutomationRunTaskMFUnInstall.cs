/*
 * Initializes a run machine from the task args, uninstalls the SDKs, then raises
 * "AutomationTaskMFUnInstallCompleted" with the lower-cased machine name as Info. It returns false
 * when Init yields no build args or the uninstall fails. A failure to raise the event is only
 * logged.
 */
using System;
using System.Timers;

using Microsoft.SPOT.Automation.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    class AutomationRunTaskMFUnInstall : AutomationTask
    {
        #region AutomationTask Members
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            SetupAutomationRunMachine machine = new SetupAutomationRunMachine();
            BuildEventArgs buildArgs = machine.Init(taskArgs);
            if (null == buildArgs)
            {
                //invalid automation args.
                return false;
            }
            if (!machine.UninstallSDKs(buildArgs, true))
            {
                return false;
            }

            try
            {
                //Set info as suite cannot be null for the run result events
                buildArgs.Info = Environment.MachineName.ToLower();
                // The event is raised only after a successful uninstall.
                IServiceControllerFactory.GetServiceController().OnAutomationEvent("AutomationTaskMFUnInstallCompleted", buildArgs);
            }
            catch (Exception e)
            {
                // A failure here is logged but does not change the true result.
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Exception thrown when firing the AutomationTaskMFUnInstallCompleted: " + e.Message);
            }
            return true;
        }
        #endregion
    }
}
