/*
 * Runs the device test tasks on a simulated test machine. A Bench copies the sample drop and
 * writes each device as a folder of model, name and state files. It also starts a power process on
 * a free port and sets the SDK's InstallRoot in the registry, and its Settings pass the devices
 * folder and power port to every run. Tests check the task's output and log, the device files the
 * task changed, the resets logged, the TestLogs and profiler rows, and the controller events. The
 * last two tests build their own SDK folder under a new version and select it through
 * ProductVersion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.SPOT.Automation.System.Common;
using Microsoft.Win32;
using Xunit;

namespace Tests.Automation005
{
    // A test-run machine: a copy of the sample drop, simulated devices (model, name, state) and the
    // power switch stand-in for them, with the stand-in SDK as the registry's InstallRoot.
    public class Bench : IDisposable
    {
        public readonly string Drop = Repo.NewDir() + "/";
        public readonly string Devices = Repo.NewDir();
        /// <summary>
        /// Passed to every run, and tests may change entries before a run, as the ProductVersion
        /// tests do.
        /// </summary>
        public readonly Dictionary<string, string> Settings;
        readonly Process power;

        public Bench(params string[] devices)
        {
            SetInstallRoot("4.0", Repo.Path2("stubs", "sdk"));
            Copy(Path.Combine(Lab.Samples, "drop"), Drop);
            // Devices come in threes of model, name and state, and each folder takes its array
            // index, so two devices become device0 and device3. An array whose length is not a
            // multiple of three throws.
            for (int i = 0; i < devices.Length; i += 3)
            {
                string folder = Directory.CreateDirectory(Path.Combine(Devices, "device" + i)).FullName;
                File.WriteAllText(Path.Combine(folder, "model"), devices[i]);
                File.WriteAllText(Path.Combine(folder, "name"), devices[i + 1]);
                File.WriteAllText(Path.Combine(folder, "state"), devices[i + 2]);
            }
            int port = Lab.FreePort();
            power = Process.Start(new ProcessStartInfo("mono", Path.Combine(Lab.Tools, "LabTools.exe") + " power " + port + " " + Devices) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the power process prints its first line, which is taken as the sign
            // that it is ready.
            power.StandardOutput.ReadLine();
            // MFDeployDevices gives the task the devices folder, and PowerControllerPort the port
            // the power process was started on.
            Settings = new Dictionary<string, string> { { "MFDeployDevices", Devices }, { "PowerControllerPort", port.ToString() } };
        }

        // Where the SDK of that version is installed; written out at once for the task's process.
        public static void SetInstallRoot(string version, string root)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Wow6432Node\Microsoft\.NETMicroFramework\v" + version))
            {
                key.SetValue("InstallRoot", root);
                key.Flush();
            }
        }

        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            // Copies files first, then subfolders, recursively. File.Copy does not overwrite, so
            // the target must not already hold these files, as the fresh Drop does not.
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// index is the folder's number, not the device's position: 0 is the first device, 3 the
        /// second.
        /// </summary>
        public string Device(int index, string file) { return File.ReadAllText(Path.Combine(Devices, "device" + index, file)).Trim(); }

        /// <summary>
        /// One line of resets.log per reset; zero when the file does not exist yet.
        /// </summary>
        public int Resets { get { string log = Path.Combine(Devices, "resets.log"); return File.Exists(log) ? File.ReadAllLines(log).Length : 0; } }

        public Run Run(Lab lab, string task, int build, params string[] extra)
        {
            // Every run gets the build number, branch main and the bench's drop, followed by any
            // extra arguments.
            return new Run(lab, task, Path.Combine(Lab.Samples, "PortingKitBuild.xml"), Settings, new[] { build.ToString(), "main", Drop }.Concat(extra).ToArray());
        }

        public void Dispose() { power.Kill(); }
    }

    [Collection("lab")]
    public class TestRunTests
    {
        readonly Lab lab;
        public TestRunTests(Lab lab) { this.lab = lab; }

        static int NewBuild() { return new Random(Guid.NewGuid().GetHashCode()).Next(1000000, 2000000000); }

        static int[] Row(int build)
        {
            // Single fails unless exactly one TestLogs row has this build. The columns come in the
            // same order as the expected arrays below.
            return new SQLLogger().TestLogs.Where(r => r.BuildNumber == build)
                .Select(r => new[] { r.ResultID, r.PassCount, r.FailCount, r.SkipCount, r.KnownFailureCount, r.TotalTestCases, r.TransportID }).Single();
        }

        [Fact]
        public void DevBuildsInstallsRunsOnTheEmulatorAndStoresTheResults()
        {
            using (var bench = new Bench())
            {
                int build = NewBuild();
                var run = bench.Run(lab, "AutomationRunTaskForDevBuilds", build);
                Assert.Contains("returned True", run.Output);
                Assert.Contains("Installed " + bench.Drop + "SDK/MicroFrameworkSDK.MSI", run.Output);
                Assert.Contains("Uninstalled " + bench.Drop + "SDK/MicroFrameworkSDK.MSI", run.Output);
                // Expected values in Row's column order: result column 2, 3 passed, 1 failed, 1
                // skipped, 1 known failure, 6 in all, transport 5.
                Assert.Equal(new[] { 2, 3, 1, 1, 1, 6, 5 }, Row(build));
                Assert.Contains("Threading.MonitorTimeout: fail", File.ReadAllText(bench.Drop + "Threading.log"));
                Assert.Contains("<td>Threading</td><td>Fail</td>", File.ReadAllText(bench.Drop + "results.htm"));

                int skipped = NewBuild();
                // With the extra arguments Debug and mfala the task skips its work and logs that,
                // but still returns True, and it writes no row.
                var mfala = bench.Run(lab, "AutomationRunTaskForDevBuilds", skipped, "Debug", "mfala");
                Assert.Contains("returned True", mfala.Output);
                Assert.Contains("Skipping running AutomationRunTaskForDevBuilds", mfala.Log);
                Assert.False(new SQLLogger().TestLogs.Any(r => r.BuildNumber == skipped));
            }
        }

        [Theory]
        [InlineData("AutomationRunTaskForFreeScale", "imxs", "0001234", "MFLab-FreescaleDevice", "FreescaleRunTaskCompleted", 2)]
        [InlineData("AutomationRunTaskForSam9", "at91sam9261_ek", "0005678", "a7e70ea2", "Sam9RunTaskCompleted", 2)]
        [InlineData("AutomationRunTaskForPCM023", "com1", "", "", "PCM023RunTaskCompleted", 3)]
        public void ImageIsInstalledOnTheDeviceAndTheTestsRun(string task, string model, string name, string newName, string completed, int transport)
        {
            using (var bench = new Bench(model, name, "TinyCLR"))
            {
                int build = NewBuild();
                var run = bench.Run(lab, task, build);
                Assert.Contains("returned True", run.Output);
                Assert.Equal(newName, bench.Device(0, "name"));
                // The device's ER_FLASH file shows the image written at this address.
                Assert.StartsWith("ER_FLASH 0x10000040", bench.Device(0, "ER_FLASH"));
                Assert.Equal("TinyCLR", bench.Device(0, "state"));
                Assert.Equal(new[] { 2, 3, 1, 1, 1, 6, transport }, Row(build));
                Assert.Contains(lab.Events, e => e.StartsWith(completed + ":") && e.Contains(" " + build + " "));
            }
        }

        [Fact]
        public void ProfilingRunStoresTheProfilerTimes()
        {
            // The device starts in NoConnection. The test expects at least one reset and an
            // instrumented image written at a different address.
            using (var bench = new Bench("imxs", "0000042", "NoConnection"))
            {
                int build = NewBuild();
                var run = bench.Run(lab, "AutomationRunTaskForProfiling", build);
                Assert.Contains("returned True", run.Output);
                Assert.True(bench.Resets >= 1);
                Assert.StartsWith("ER_FLASH 0x10000080 instrumented", bench.Device(0, "ER_FLASH"));
                var db = new SQLLogger();
                int logId = db.TestLogs.Single(r => r.BuildNumber == build).ID;
                // Profiler rows are found by the drop's Threading.log path and sorted by inclusive
                // time, and each must point to this build's TestLogs row.
                var rows = db.GetTable<CLRProfilerDataTable>().Where(r => r.LogFile == bench.Drop + "Threading.log").OrderBy(r => r.InclusiveTime).ToList();
                Assert.Equal(new[] { 80, 120, 300 }, rows.Select(r => r.InclusiveTime));
                Assert.All(rows, r => Assert.Equal(logId, r.LogId));
                Assert.Contains(lab.Events, e => e.StartsWith("ProfilingRunTaskCompleted:") && e.Contains(" " + build + " "));
            }
        }

        [Fact]
        public void UnInstallRemovesTheSdkAndReports()
        {
            using (var bench = new Bench())
            {
                // Before the SDK is installed, the task returns False.
                Assert.Contains("returned False", bench.Run(lab, "AutomationRunTaskMFUnInstall", NewBuild()).Output);
                string sdk = Path.Combine(Path.GetTempPath(), "MicroFrameworkSDK", "version.txt");
                // Installs the SDK directly with LabTools' msiexec command, which leaves
                // version.txt in the temp folder for the uninstall to remove.
                Process.Start(new ProcessStartInfo("mono", Path.Combine(Lab.Tools, "LabTools.exe") + " msiexec /i " + bench.Drop + "SDK/MicroFrameworkSDK.MSI") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
                Assert.True(File.Exists(sdk));

                int build = NewBuild();
                var run = bench.Run(lab, "AutomationRunTaskMFUnInstall", build);
                Assert.Contains("Uninstalled " + bench.Drop + "SDK/MicroFrameworkSDK.MSI", run.Output);
                Assert.Contains("returned True", run.Output);
                Assert.False(File.Exists(sdk));
                Assert.Contains(lab.Events, e => e.StartsWith("AutomationTaskMFUnInstallCompleted:") && e.Contains(" " + build + " "));

                // No build arguments at all, so the task fails and logs that.
                var bare = new Run(lab, "AutomationRunTaskMFUnInstall", Path.Combine(Lab.Samples, "PortingKitBuild.xml"), bench.Settings);
                Assert.Contains("returned False", bare.Output);
                Assert.Contains("The task arguments carry no build", bare.Log);
            }
        }

        [Fact]
        public void MissingDeviceIsPowerResetThenReported()
        {
            using (var bench = new Bench("imxs", "0000077", "TinyCLR"))
            {
                // The only device has the model the FreeScale case uses, not the Sam9 one. The
                // test expects two resets, a nonzero exit with no returned line, and the device's
                // name left as it was.
                var run = bench.Run(lab, "AutomationRunTaskForSam9", NewBuild());
                Assert.NotEqual(0, run.ExitCode);
                Assert.DoesNotContain("returned", run.Output);
                Assert.Equal(2, bench.Resets);
                Assert.Equal("0000077", bench.Device(0, "name"));
            }
        }

        [Fact]
        public void FailingDeployStopsTheRun()
        {
            using (var bench = new Bench("com1", "", "TinyCLR"))
            {
                // Without the image's signature, each install attempt fails; after the third
                // attempt the run stops without writing a TestLogs row.
                File.Delete(bench.Drop + "ARM/RVDS3.1/LE/FLASH/debug/PCM023/bin/tinyclr.hex/ER_FLASH.sig");
                int build = NewBuild();
                var run = bench.Run(lab, "AutomationRunTaskForPCM023", build);
                Assert.NotEqual(0, run.ExitCode);
                Assert.Contains("Attempt #3 to install the flash image.", run.Log);
                Assert.Contains("Image or signature missing", run.Log);
                Assert.False(new SQLLogger().TestLogs.Any(r => r.BuildNumber == build));
            }
        }

        [Fact]
        public void EngineTypesThatFailToLoadAreLeftOut()
        {
            // The engine has a type whose base class lies in FlashSectorData.dll, which the SDK lacks.
            string root = Repo.NewDir(), lib = Repo.NewDir();
            Directory.CreateDirectory(Path.Combine(root, "tools"));
            Bench.Copy(Repo.Path2("stubs", "sdk", "Tests"), Path.Combine(root, "Tests"));
            File.WriteAllText(Path.Combine(lib, "a.cs"), "public class FlashSectorData { }");
            File.WriteAllText(Path.Combine(lib, "b.cs"), "public class FlashSectorDataReader : FlashSectorData { }");
            // FlashSectorData.dll stays in lib and is not copied next to MFDeployEngine.dll, so
            // loading the engine's types cannot resolve FlashSectorDataReader's base class.
            Process.Start(new ProcessStartInfo("mcs", "-target:library -out:" + lib + "/FlashSectorData.dll " + lib + "/a.cs") { UseShellExecute = false }).WaitForExit();
            Process.Start(new ProcessStartInfo("mcs", "-target:library -r:" + lib + "/FlashSectorData.dll -out:" + root + "/tools/MFDeployEngine.dll " +
                Repo.Path2("stubs", "MFDeployEngine", "MFDeployEngine.cs") + " " + lib + "/b.cs") { UseShellExecute = false }).WaitForExit();
            Bench.SetInstallRoot("9.8", root);
            using (var bench = new Bench("imxs", "0001234", "TinyCLR"))
            {
                // Set after the Bench is built but before the run, which reads Settings when it
                // starts, so this run looks up the 9.8 InstallRoot.
                bench.Settings["ProductVersion"] = "9.8";
                var run = bench.Run(lab, "AutomationRunTaskForFreeScale", NewBuild());
                Assert.Contains("ReflectionTypeLoadException: ", run.Log);
                // The type that failed to load is logged and left out; the run still renames the
                // device and returns True.
                Assert.Contains("returned True", run.Output);
                Assert.Equal("MFLab-FreescaleDevice", bench.Device(0, "name"));
            }
        }

        [Fact]
        public void MissingTestRunnerFailsTheRun()
        {
            // This SDK root has the engine but no Tests folder, so the deploy succeeds and then
            // the test runner's path is missing.
            string root = Repo.NewDir();
            Directory.CreateDirectory(Path.Combine(root, "tools"));
            File.Copy(Repo.Path2("stubs", "sdk", "tools", "MFDeployEngine.dll"), Path.Combine(root, "tools", "MFDeployEngine.dll"));
            Bench.SetInstallRoot("9.9", root);
            using (var bench = new Bench("com1", "", "TinyCLR"))
            {
                bench.Settings["ProductVersion"] = "9.9";
                var run = bench.Run(lab, "AutomationRunTaskForPCM023", NewBuild());
                Assert.NotEqual(0, run.ExitCode);
                Assert.Contains("Deployed the flash image", run.Log);
                Assert.Contains("An exception was thrown in PrepAndRunTests: Could not find a part of the path \"" + root + "/Tests/Tools/RunTests.exe", run.Log);
            }
        }
    }
}
