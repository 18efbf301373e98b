/*
 * Drives the automation tasks end to end. One shared Lab starts a service controller process and a
 * mail process and collects what they produce. Each Run starts TaskHost under Mono in its own
 * scratch root, with its own event log, and waits for it to finish. Tests then read the run's
 * output, exit code and event log, the files it wrote under that root, and the controller lines
 * and mail files gathered in the Lab. Every class in the "lab" collection shares that one Lab, so
 * each test finds its own events and mails by build number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests.Automation005
{
    // The lab around the tasks: the service controller stand-in on a free port, and the mail server
    // stand-in on port 25 (smtphost is this machine, as the README's setup makes it).
    public class Lab : IDisposable
    {
        public static readonly string Bin = Path.Combine("bin", "Debug", "net48");
        public static readonly string Tools = Repo.Path2("stubs", "LabTools", Bin);
        public static readonly string Samples = Repo.Path2("005_MicrosoftSPOTAutomationSystemCom", "samples");
        /// <summary>
        /// Field initializers run before the constructor body, so the mail folder and the
        /// controller port already exist when the processes are started with them.
        /// </summary>
        public readonly string Mail = Repo.NewDir();
        public readonly int ControllerPort = FreePort();
        readonly Process controller, smtp;
        readonly List<string> events = new List<string>();

        public Lab()
        {
            controller = Start(Repo.Path2("stubs", "ServiceController", Bin, "ServiceController.exe"), ControllerPort.ToString());
            // The handler is attached before BeginOutputReadLine so no line is missed. It runs on
            // pool threads, hence the lock it shares with Events, and a null Data marks the end of
            // the stream.
            controller.OutputDataReceived += (s, e) => { lock (events) if (e.Data != null) events.Add(e.Data); };
            controller.BeginOutputReadLine();
            smtp = Start(Path.Combine(Tools, "LabTools.exe"), "smtp 25 " + Mail);
            // A fixed 1.5-second pause lets both processes start before the first test uses them.
            Thread.Sleep(1500);
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused loopback port. The listener is stopped at
            // once, so the port is free again for a child process to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static Process Start(string exe, string args)
        {
            var p = new Process { StartInfo = new ProcessStartInfo("mono", exe + " " + args) { UseShellExecute = false, RedirectStandardOutput = true } };
            p.Start();
            return p;
        }

        public string[] Events { get { lock (events) return events.ToArray(); } }

        /// <summary>
        /// Reads every file in the mail folder on each call, so the result includes mails from all
        /// earlier tests in the collection.
        /// </summary>
        public string[] Mails { get { return Directory.GetFiles(Mail).Select(File.ReadAllText).ToArray(); } }

        public void Dispose()
        {
            controller.Kill();
            smtp.Kill();
        }
    }

    // One task run through the example host, in a scratch root with its own event log.
    public class Run
    {
        public readonly string Root = Repo.NewDir();
        /// <summary>
        /// Both end in a slash so callers can append a build number and more path, as in PKRoot +
        /// build + "/".
        /// </summary>
        public string PKRoot { get { return Path.Combine(Root, "PK") + "/"; } }
        public string Share { get { return Path.Combine(Root, "Share") + "/"; } }
        public string Output;
        public int ExitCode;

        public Run(Lab lab, string task, string parameters, params string[] build) : this(lab, task, parameters, new Dictionary<string, string>(), build) { }

        public Run(Lab lab, string task, string parameters, Dictionary<string, string> settings, params string[] build)
        {
            // The command line is TaskHost.exe, the assembly name, the task's full type name, the
            // parameters file, then the build arguments in order. The constructor runs the task to
            // the end before returning.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] {
                Repo.Path2("005_MicrosoftSPOTAutomationSystemCom", "TaskHost", Lab.Bin, "TaskHost.exe"),
                "Microsoft.SPOT.Automation.System.Common", "Microsoft.SPOT.Automation.System.Common." + task, parameters }.Concat(build)))
            { UseShellExecute = false, RedirectStandardOutput = true };
            var env = start.EnvironmentVariables;
            // Lab.Tools comes first on PATH, then the user's .dotnet tools, then the inherited
            // PATH, so the task finds these tools ahead of any others with the same name.
            env["PATH"] = Lab.Tools + ":" + Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".dotnet", "tools") + ":" + env["PATH"];
            // Mono's local event log keeps its entries as files under this folder; Log reads them
            // back from the Application subfolder.
            env["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "events");
            env["PortingKitBuildRoot"] = PKRoot;
            env["PortingKitShareName"] = Share;
            env["ServiceControllerPort"] = lab.ControllerPort.ToString();
            // Applied last, so a test's settings override any variable set above, such as the
            // controller port or the build root.
            foreach (var s in settings) env[s.Key] = s.Value;
            using (var p = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe while this side waits.
                Output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                ExitCode = p.ExitCode;
            }
        }

        public string Log
        {
            get
            {
                string dir = Path.Combine(Root, "events", "Application");
                // Empty when the task wrote nothing to the event log; otherwise every entry file,
                // joined by newlines.
                return Directory.Exists(dir) ? string.Join("\n", Directory.GetFiles(dir).Select(File.ReadAllText)) : "";
            }
        }
    }

    [CollectionDefinition("lab")]
    public class LabCollection : ICollectionFixture<Lab> { }

    [Collection("lab")]
    public class TaskTests
    {
        readonly Lab lab;
        public TaskTests(Lab lab) { this.lab = lab; }

        static string Parameters { get { return Path.Combine(Lab.Samples, "PortingKitBuild.xml"); } }

        [Fact]
        public void BuildEventTaskLogsTheBuildAndTheRootRequester()
        {
            var run = new Run(lab, "BuildEventTask", Parameters, "77", "main", Repo.NewDir(), "Release", "alice");
            Assert.Contains("returned True", run.Output);
            Assert.Contains("Requester:    alice", run.Log);
            Assert.Contains("BuildNumber:  77", run.Log);
            Assert.Contains("Flavor:       Release", run.Log);

            // With no build arguments the host exits with 1, and the task writes none of its
            // sample entry.
            var bare = new Run(lab, "BuildEventTask", Parameters);
            Assert.Equal(1, bare.ExitCode);
            Assert.DoesNotContain("Build Event Task Sample", bare.Log);
        }

        [Fact]
        public void PortingKitBuildInstallsBuildsReportsAndUninstalls()
        {
            // A random build number keeps this run's folders, events and mails apart from those of
            // other runs in the same Lab.
            int build = new Random().Next(100000, 900000);
            var run = new Run(lab, "PortingKitBuild", Parameters, build.ToString(), "main", Path.Combine(Lab.Samples, "drop"));
            Assert.Contains("returned True", run.Output);

            string dir = run.PKRoot + build + "/";
            Assert.True(File.Exists(dir + "PK1.CAB"));
            Assert.Contains("Installed", File.ReadAllText(dir + "MfPkInstall.log"));
            Assert.Contains("Uninstalled", File.ReadAllText(dir + "MfPkUninstall.log"));
            Assert.Contains("ER_DAT", File.ReadAllText(dir + "Install/BuildOutput/ADS/Release/FLASH/tinyclr.hex"));
            Assert.Contains("Normal environment", File.ReadAllText(dir + "Install/BuildOutput/Logs/ADS_FLASH_Release_Normal.log"));

            string results = File.ReadAllText(run.Share + build + "/Install/BuildOutput/BuildResults.main.xml");
            Assert.Contains("<Result>Errors</Result>", results);
            Assert.Contains("<Status>Complete</Status>", results);
            // Counts occurrences by splitting: n matches give n + 1 pieces, so two Pass results
            // give three pieces.
            Assert.Equal(2, results.Split(new[] { "<Result>Pass</Result>" }, StringSplitOptions.None).Length - 1);
            // Carriage returns are removed so the two-line match holds whatever line endings the
            // file uses.
            Assert.Contains("<Description>GCCARM RAM STD</Description>\n      <Result>Fail</Result>", results.Replace("\r", ""));

            Assert.Contains(lab.Events, e => e.StartsWith("BuildEvent:") && e.Contains(build + " Debug GCCARM RAM STD: Fail"));
            Assert.Contains(lab.Mails, m => m.Contains("Subject: BUILDMAIL: Porting Kit Build (MAIN, " + build + ") - Errors") && m.Contains("To: team@mail.example"));
            Assert.Contains(lab.Mails, m => m.Contains("Subject: Porting Kit Build Result: Fail - main - " + build));
        }

        [Fact]
        public void PortingKitBuildStopsWhenTheInstallFails()
        {
            string drop = Repo.NewDir();
            Directory.CreateDirectory(Path.Combine(drop, "main_PortingKits"));
            string msi = Path.Combine(drop, "main_PortingKits", "MicroFrameworkPK.MSI");
            // Replaces the drop's installer with an executable script whose body names no files.
            // The run must then stop before any BuildOutput folder is made.
            File.WriteAllText(msi, "#!/usr/bin/env msirun\nno files\n");
            Process.Start("chmod", "+x " + msi).WaitForExit();

            var run = new Run(lab, "PortingKitBuild", Parameters, "31", "main", drop);
            Assert.Contains("returned False", run.Output);
            Assert.Contains("Porting Kit install failed with error code", run.Log);
            Assert.False(Directory.Exists(run.PKRoot + "31/Install/BuildOutput"));
            Assert.Contains(lab.Mails, m => m.Contains("Subject: Porting Kit Install on") && m.Contains("FAILED"));
        }

        [Fact]
        public void PortingKitBuildGoesOnWithoutTheServiceController()
        {
            var settings = new Dictionary<string, string> { { "ServiceControllerPort", Lab.FreePort().ToString() } };
            var run = new Run(lab, "PortingKitBuild", Parameters, settings, "32", "main", Path.Combine(Lab.Samples, "drop"));
            Assert.Contains("returned True", run.Output);
            Assert.Contains("Unable to send build event to the service controller", run.Log);
        }

        [Fact]
        public void HardwareTaskRunsTheScenarioScript()
        {
            var run = new Run(lab, "PortingKitBuild", Parameters, "41", "main", Path.Combine(Lab.Samples, "drop"));
            Directory.CreateDirectory(run.PKRoot + "Scenarios");
            File.Copy(Path.Combine(Lab.Samples, "Scenarios", "PKTest.PS1"), run.PKRoot + "Scenarios/PKTest.PS1");
            // The hardware run gets the first run's build root instead of its own, so it finds the
            // scenario script copied there.
            var settings = new Dictionary<string, string> { { "PortingKitBuildRoot", run.PKRoot } };
            var test = new Run(lab, "AutomationRunTaskForHardware", Parameters, settings, "41", "main", Repo.NewDir());
            Assert.Contains("returned True", test.Output);
            Assert.Equal("build 41: ADS", File.ReadAllText(run.PKRoot + "Scenarios/PKTest.log").Trim());
        }

        [Fact]
        public void MSBuildProcessRunsTheBuildInTheTargetVisualStudioEnvironment()
        {
            string root = Repo.NewDir();
            Directory.CreateDirectory(Path.Combine(root, "main"));
            File.WriteAllText(Path.Combine(root, "main", "setenv.cmd"), "set BRANCHENV=main");
            // The settings name vcvarsall2010.bat, found in the working folder.
            File.WriteAllText(Path.Combine(root, "vcvarsall2010.bat"), "set VCENV=vs2010");
            File.WriteAllText(Path.Combine(root, "x.proj"), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
                "<Target Name=\"Show\"><Message Importance=\"high\" Text=\"env $(VCENV) $(BRANCHENV)\"/></Target></Project>");
            // This changes PATH for the whole test process, so later tests in it see the change
            // too.
            Environment.SetEnvironmentVariable("PATH", Lab.Tools + ":" + Environment.GetEnvironmentVariable("PATH"));
            var build = new Microsoft.SPOT.Automation.System.Common.MSBuildProcess { WorkingDirectory = root, Branch = "main", Project = "x.proj", Target = "Show" };
            build.TargetVisualStudio = "2010";
            // The project's message prints both variables, so the expected output shows that the
            // working folder's vcvarsall2010.bat and the branch's setenv.cmd both ran.
            Assert.Equal(0, build.Build());
            Assert.Contains("env vs2010 main", build.StandardOutput.ToString());
        }

        [Fact]
        public void ServiceUpdateHandsTheControllerToTheUpdater()
        {
            // A new GUID is both the symbols file's text and part of the update file's name, so
            // the checks below can only pass on files copied by this run.
            string source = Repo.NewDir(), symbols = Guid.NewGuid().ToString("N");
            File.Copy(Path.Combine(Lab.Tools, "ServiceUpdater.exe"), Path.Combine(source, "ServiceUpdater.exe"));
            File.WriteAllText(Path.Combine(source, "ServiceUpdater.pdb"), symbols);
            string update = "update-" + symbols + ".txt";
            File.WriteAllText(Path.Combine(source, update), "new version");

            string controller = Repo.Path2("stubs", "ServiceController", Lab.Bin, "ServiceController.exe");
            // .NET finds the copied updater in the working folder; Mono looks on PATH.
            var start = new ProcessStartInfo("mono", controller + " update " + source) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PATH"] = Path.GetDirectoryName(controller) + ":" + start.EnvironmentVariables["PATH"];
            var p = Process.Start(start);
            // The updater shares the controller's output, so this ends when both have.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.DoesNotContain("Service updater failed", output);
            Assert.Contains("Service to restart: mfservicecontroller", output);
            string target = Path.GetDirectoryName(controller);
            Assert.Equal(symbols, File.ReadAllText(Path.Combine(target, "ServiceUpdater.pdb")));
            Assert.True(File.Exists(Path.Combine(target, "ServiceUpdater.exe")));
            Assert.Equal("new version", File.ReadAllText(Path.Combine(target, update)));
            // The update file lands in the controller's own build folder, which later runs use, so
            // it is deleted.
            File.Delete(Path.Combine(target, update));
        }
    }
}
