/*
 * Stand-in for the SDK's test runner (not the real one). TestSystem.RunTests "runs" the test list in
 * the tests folder under ResultsFolder (the build's drop): each <suite>.txt holds one line per test
 * method, "<method> <pass|fail|skip|knownfailure> <inclusive ms> <exclusive ms>". It fills the counts
 * and one BaseTest per suite (with profiler times on a profiler run), writes each suite's log and
 * results.htm into ResultsFolder.
 *   RunTests <results folder> [profile]
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Microsoft.SPOT.Platform.Test
{
    public enum TransportType
    {
        Emulator,
        USB,
        Serial,
        TCPIP
    }

    [Serializable]
    public class ProfilerTestMethod
    {
        public string TestMethod { get; set; }
        public int InclusiveTime { get; set; }
        public int ExclusiveTime { get; set; }
    }

    [Serializable]
    public class BaseTest
    {
        public string Name { get; set; } = "";
        public string Location { get; set; } = "";
        public string ExeLocation { get; set; } = "";
        public string Result { get; set; } = "";
        public string LogFile { get; set; } = "";
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool TimedOut { get; set; }
        public bool EmulatorCrashed { get; set; }
        public int TotalTestCases { get; set; }
        public int TestMethodPassCount { get; set; }
        public int TestMethodFailCount { get; set; }
        public int TestMethodSkipCount { get; set; }
        public int TestMethodKnownFailureCount { get; set; }
        public ArrayList TestMethods { get; set; }
    }

    public class TestSystem
    {
        public bool DisplayLog { get; set; } = true;
        public string BuildNumber { get; set; }
        public string Branch { get; set; }
        public string BuildFlavor { get; set; }
        public string ResultsFolder { get; set; }
        public TransportType Transport { get; set; }
        public string Device { get; set; } = "emulator";
        public string FullDeviceName { get; set; }
        public bool IsProfilerRun { get; set; }
        public int TotalTestCases { get; private set; }
        public int PassCount { get; private set; }
        public int FailCount { get; private set; }
        public int SkipCount { get; private set; }
        public int KnownFailureCount { get; private set; }
        public ArrayList TestResultList { get; private set; } = new ArrayList();

        public void RunTests()
        {
            string tests = Path.Combine(ResultsFolder, "tests");
            string page = "<html><body><h3>" + Branch + " " + BuildNumber + " " + BuildFlavor + " on " + Transport + " " + Device + "</h3><table>";
            foreach (string file in Directory.GetFiles(tests, "*.txt").OrderBy(f => f))
            {
                BaseTest suite = new BaseTest { Name = Path.GetFileNameWithoutExtension(file), Location = file, ExeLocation = file, StartTime = DateTime.Now };
                suite.LogFile = Path.Combine(ResultsFolder, suite.Name + ".log");
                suite.TestMethods = IsProfilerRun ? new ArrayList() : null;
                using (StreamWriter log = new StreamWriter(suite.LogFile))
                {
                    foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
                    {
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        suite.TotalTestCases++;
                        switch (parts[1].ToLowerInvariant())
                        {
                            case "pass": suite.TestMethodPassCount++; break;
                            case "fail": suite.TestMethodFailCount++; break;
                            case "skip": suite.TestMethodSkipCount++; break;
                            default: suite.TestMethodKnownFailureCount++; break;
                        }
                        if (IsProfilerRun)
                        {
                            suite.TestMethods.Add(new ProfilerTestMethod { TestMethod = parts[0], InclusiveTime = int.Parse(parts[2]), ExclusiveTime = int.Parse(parts[3]) });
                        }
                        log.WriteLine(parts[0] + ": " + parts[1]);
                    }
                }
                suite.Result = suite.TestMethodFailCount == 0 ? "Pass" : "Fail";
                suite.EndTime = DateTime.Now;
                TotalTestCases += suite.TotalTestCases;
                PassCount += suite.TestMethodPassCount;
                FailCount += suite.TestMethodFailCount;
                SkipCount += suite.TestMethodSkipCount;
                KnownFailureCount += suite.TestMethodKnownFailureCount;
                TestResultList.Add(suite);
                page += "<tr><td>" + suite.Name + "</td><td>" + suite.Result + "</td><td>" + suite.TestMethodPassCount + "/" + suite.TotalTestCases + "</td></tr>";
            }
            File.WriteAllText(Path.Combine(ResultsFolder, "results.htm"), page + "</table></body></html>");
            if (DisplayLog)
            {
                Console.WriteLine("{0} test cases: {1} passed, {2} failed, {3} skipped, {4} known failures", TotalTestCases, PassCount, FailCount, SkipCount, KnownFailureCount);
            }
        }

        static void Main(string[] args)
        {
            new TestSystem { ResultsFolder = args[0], IsProfilerRun = args.Length > 1 }.RunTests();
        }
    }
}
