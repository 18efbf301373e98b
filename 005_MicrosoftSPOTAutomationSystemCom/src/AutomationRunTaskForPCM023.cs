/*
 * Flashes the debug image for one serial-attached board from the build's drop folder, runs the
 * tests over serial, and then raises "PCM023RunTaskCompleted". It returns false only when Init
 * produces no build args. Exceptions from flashing or testing leave Execute, while a failure to
 * raise the completion event is only logged.
 */
using System;
using System.IO;
using System.Timers;

using Microsoft.SPOT.Automation.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    class AutomationRunTaskForPCM023 : AutomationTask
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

            string devicePrefix = "com1";
            // Only the starting name handed to the loader; the name it returns replaces this
            // value.
            string deviceName = "PhytecPCM023";

            string imageToInstall = Path.Combine(buildArgs.DropRoot.FullName, "ARM", "RVDS3.1", "LE", "FLASH", "debug", "PCM023", "bin", "tinyclr.hex");
            // Because the prefix is com1, PrepAndRunTests sends "com1" as the device name and
            // takes the device id from the text after the last underscore of this returned name.
            deviceName = InstallUtility.InstallImage(imageToInstall, "serial", devicePrefix, deviceName, false, SetupAutomationRunMachine.ProductVersion);
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Installed the image on the device from " + imageToInstall);

            // PrepAndRunTests lower-cases the transport, so "Serial" skips the USB-only null
            // check.
            InstallUtility.PrepAndRunTests(devicePrefix, "Serial", deviceName, machine, buildArgs, false);

            try
            {
                buildArgs.Info = "PCM023 Run Completed";
                IServiceControllerFactory.GetServiceController().OnAutomationEvent("PCM023RunTaskCompleted", buildArgs);
            }
            catch (Exception e)
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Exception thrown when firing the PCM023RunTaskCompleted: " + e.Message);
            }
            return true;
        }
        #endregion
    }
}
