/*
 * Task that prepares a run machine and flashes a firmware image from the build drop onto a
 * USB-attached board. It then runs the tests on the board and notifies the service controller that
 * the run finished.
 */
using System;
using System.IO;

namespace Microsoft.SPOT.Automation.System.Common
{
    class AutomationRunTaskForFreeScale : AutomationTask
    {
        /// <summary>
        /// Installs the image on the Freescale device and runs the tests on it
        /// </summary>
        /// <param name="taskArgs">the task parameters that have put into the queue</param>
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            // Execute is an explicit interface implementation, so it is callable only through an
            // AutomationTask reference. Init returns the BuildEventArgs whose DropRoot locates the
            // image.
            SetupAutomationRunMachine runMachine = new SetupAutomationRunMachine();
            BuildEventArgs eventArgs = runMachine.Init(taskArgs);

            // if we dont get anything back, bail
            if (eventArgs == null)
            {
                return false;
            }

            // if the board is not reset, an active card reader will fail. So lets reset the board without a card reader in place.
            MFPowerController.Reset();

            // install image on hardware
            String devicePrefix = "imxs";
            String deviceName = "MFLab-FreescaleDevice";
            String imageDrop = eventArgs.DropRoot.FullName;

            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Preparing to install the imxs_net image from " + imageDrop);

            string imageName = Path.Combine(imageDrop, "ARM", "RVDS3.1", "LE", "FLASH", "debug", "iMXS_net", "bin", "tinyclr.hex");

            // InstallImage returns the device name used from here on, replacing the default; the
            // same devicePrefix value is passed to both install calls.
            deviceName = InstallUtility.InstallImage(imageName, "usb", devicePrefix, deviceName, false, SetupAutomationRunMachine.ProductVersion);

            // update log
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Installed the image on the device from " + imageName);

            // install files on hardware and run tests, using the maindrop as a unique identifier for the files
            InstallUtility.PrepAndRunTests(devicePrefix, "USB", deviceName, runMachine, eventArgs, false);

            try
            {
                // The completion event carries this machine's name, lower-cased, in Info. A
                // failure to reach the controller is only logged, so the task still reports
                // success once the tests have run.
                eventArgs.Info = Environment.MachineName.ToLower();
                IServiceControllerFactory.GetServiceController().OnAutomationEvent("FreescaleRunTaskCompleted", eventArgs);
            }
            catch (Exception e)
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Exception thrown when firing the FreescaleRunTaskCompleted: " + e.Message);
            }

            // everything okay
            return true;
        }
    }
}
