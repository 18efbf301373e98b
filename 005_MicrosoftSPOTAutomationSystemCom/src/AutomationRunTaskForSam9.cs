/*
 * Sets up the run machine from the task arguments, flashes a SAM9261 image from the build drop
 * over USB, runs the installed tests on that device, and then fires Sam9RunTaskCompleted. It
 * returns false only when Init yields no build arguments. A failure while firing the event is
 * logged and the task still returns true.
 */
using System;
using System.IO;
using Microsoft.SPOT.Automation.Build.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    internal class AutomationRunTaskForSam9 : AutomationTask
    {
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            SetupAutomationRunMachine setupAutomationMachine = new SetupAutomationRunMachine();
            BuildEventArgs buildArgs = setupAutomationMachine.Init(taskArgs);

            if (null == buildArgs)
            {
                return false;
            }

            String devicePrefix = "at91sam9261_ek";
            String device = "a7e70ea2";
            String pathToImage = Path.Combine(buildArgs.DropRoot.FullName, "ARM", "RVDS3.1", "LE", "FLASH", "debug", "SAM9261_EK", "bin", "tinyclr.hex");
            // install the SAM9261 image from the build drop
            device = InstallUtility.InstallImage(pathToImage, "usb", devicePrefix, device, false, SetupAutomationRunMachine.ProductVersion);

            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Installed the image on the device from " + pathToImage);

            InstallUtility.PrepAndRunTests(devicePrefix, "USB", device, setupAutomationMachine, buildArgs, false);
            

            //Send event indicating we have finished the AutomationRun
            try
            {
                buildArgs.Info = "Sam9 Run Completed";
                // Info is set just before the event is raised, so the handler receives it in
                // buildArgs.
                IServiceControllerFactory.GetServiceController().OnAutomationEvent("Sam9RunTaskCompleted", buildArgs);
            }
            catch (Exception e)
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Exception thrown when firing the Sam9RunTaskCompleted: " + e.Message);
            }

            return true;
        }
    }
}
