/*
 * Runs a PowerShell script with pwsh, the PowerShell found on the PATH.
 */
using System;
using System.Diagnostics;

namespace Microsoft.SPOT.Automation.Powershell
{
    public static class PowershellScript
    {
        /// <summary>
        /// Runs the script and waits for it; a script that fails throws with its error output.
        /// </summary>
        public static void Execute(String path)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("pwsh", "-NoProfile -NonInteractive -File \"" + path + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                String errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception("PowerShell script " + path + " failed with exit code " + process.ExitCode + ": " + errors);
                }
            }
        }
    }
}
