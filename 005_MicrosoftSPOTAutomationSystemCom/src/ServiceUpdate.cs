/*
 * Replaces the running controller's own files by handing the work to a separate ServiceUpdater.exe
 * process. Update copies the updater's exe and pdb from the source folder into the folder of the
 * current program (its entry assembly, which under Mono is not the process's main module). It then
 * starts the updater with that folder as working directory, passing the target folder, source
 * folder, service name and executable name as arguments, and blocks until it exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Represents the mechanism for updating machinecontroller/servicecontroller.
    /// It will launch a sub process that does the actual replacement of the 
    /// exe/pdb files.
    /// </summary>
    public class ServiceUpdate
    {
        /// <summary>
        /// Starts a process to copy the assemblies/pdb files to the current directory location.
        /// </summary>
        /// <param name="sourcePath"></param>
        public static void Update(String sourcePath)
        {
            String updatePath = 
                Path.GetDirectoryName(global::System.Reflection.Assembly.GetEntryAssembly().Location);
            
            // create updater assemblies
            String processName = Path.GetFileNameWithoutExtension(global::System.Reflection.Assembly.GetEntryAssembly().Location);
            // Only two executable names map to a service; any other name leaves this null, which
            // String.Format writes as an empty /n: value.
            String serviceName = null;
            if (processName.ToLower() == "machinecontroller")
            {
                serviceName = "machinecontrollerservice";
            } 
            else if (processName.ToLower() == "servicecontroller")
            {
                serviceName = "mfservicecontroller";
            }
            // Both copies overwrite existing files, so an updater left from an earlier run is
            // replaced.
            File.Copy(Path.Combine(sourcePath, "ServiceUpdater.exe"), Path.Combine(updatePath, "ServiceUpdater.exe"), true);
            File.Copy(Path.Combine(sourcePath, "ServiceUpdater.pdb"), Path.Combine(updatePath, "ServiceUpdater.pdb"), true);

            ProcessStartInfo startInfo = new ProcessStartInfo("ServiceUpdater.exe", String.Format("/d:\"{0}\" /s:\"{1}\" /n:{2} /e:{3}", updatePath, sourcePath, serviceName, processName));
            startInfo.WorkingDirectory = updatePath;

            Process updater = new Process();
            updater.StartInfo = startInfo;
            updater.Start();
            updater.WaitForExit();

            throw new Exception("Service updater failed and returned " + updater.ExitCode);
        }
    }
}
