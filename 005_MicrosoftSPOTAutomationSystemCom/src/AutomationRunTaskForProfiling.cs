/*
 * Runs a profiling pass on an attached board. It prepares the automation machine for the build,
 * power-resets the board and flashes the instrumented image from the build drop. It then runs the
 * tests against the renamed device and reports completion to the service controller. The machine
 * setup object and its build arguments are passed on to the test run, so Init has to succeed
 * first.
 */
using System;
using System.IO;
using Microsoft.SPOT.Automation.Powershell;

namespace Microsoft.SPOT.Automation.System.Common
{
    class AutomationRunTaskForProfiling : AutomationTask
    {
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            SetupAutomationRunMachine setupAutomationRunMachine = new SetupAutomationRunMachine();
            BuildEventArgs buildEventArgs = setupAutomationRunMachine.Init(taskArgs);

            // Init returns null when it cannot supply build arguments, and the task then fails
            // without touching the device.
            if (null == buildEventArgs)
                return false;

            MFPowerController.Reset();
            string devicePrefix = "imxs";
            string deviceName = "MFLab-ProfilerRun";

            // The image path is the drop root, then the branch, then a fixed instrumented build
            // output path.
            string hexOutputPath = Path.Combine(buildEventArgs.DropRoot.FullName, buildEventArgs.Branch, "BuildOutput", "ARM", "RVDS3.1", "LE", "FLASH", "instrumented", "iMXS_net", "bin", "tinyclr.hex");
            // The true argument marks a profiler run, which skips the hex file check and tolerates
            // a failed dat deployment. The returned device name replaces deviceName for the test
            // run.
            deviceName = InstallUtility.InstallImage(hexOutputPath, "usb", devicePrefix, deviceName, true,
                SetupAutomationRunMachine.ProductVersion);

            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Installed the image on the device from " + hexOutputPath);
            InstallUtility.PrepAndRunTests(devicePrefix, "USB", deviceName, setupAutomationRunMachine, buildEventArgs, true);

            //Fire completion event
            try
            {
                // The lower-cased machine name is sent as the event's Info, so the receiver can
                // tell which lab machine finished.
                buildEventArgs.Info = Environment.MachineName.ToLower();
                IServiceControllerFactory.GetServiceController().OnAutomationEvent("ProfilingRunTaskCompleted",
                    buildEventArgs);
            }
            catch (Exception e)
            {
                // A failure to raise the event is only logged, and the task still reports success.
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Exception thrown when firing the ProfilingRunTaskCompleted: " + e.Message);
            }
            return true;
        }
    }
}
