/*
 * Runs a development build's tests on the emulator: set up the machine, skip when the requester is
 * "mfala", prepare, run the tests, pause, then uninstall the SDKs. Any step that reports failure
 * makes the task return false straight away.
 */
using System;
using Microsoft.SPOT.Automation.Build.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    internal class AutomationRunTaskForDevBuilds : AutomationTask
    {
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            SetupAutomationRunMachine setupAutomationMachine = new SetupAutomationRunMachine();
            BuildEventArgs buildArgs = setupAutomationMachine.Init(taskArgs);

            if (null == buildArgs)
            {
                return false;
            }
            
            // Can happen if requestedby is mfala or not
            if (string.Equals(buildArgs.EventRequester, "mfala", StringComparison.InvariantCultureIgnoreCase))
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Skipping "
                    + "running AutomationRunTaskForDevBuilds as the event requester is " + buildArgs.EventRequester);
                // A skipped run counts as success, so true is returned without preparing or
                // running anything.
                return true;
            }

            if (!setupAutomationMachine.Prep(buildArgs))
            {
                return false;
            }

            setupAutomationMachine.RunTests("microsoft", "emulator", string.Empty, buildArgs, false);

            // Waits 5000 ms after the tests return before the SDKs are uninstalled.
            global::System.Threading.Thread.Sleep(5000);

            // Always die (on exceptions)
            if (!setupAutomationMachine.UninstallSDKs(buildArgs, true))
            {
                return false;
            }

            return true;
        }
    }
}
