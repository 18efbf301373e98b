/*
 * Checks the logging classes against a PostgreSQL database. BuildLogger and TestBuildLogger write
 * rows when they are built and when their update methods run, and each test reads those rows back
 * through a new SQLLogger. Every test picks a random build number, so Single finds only that
 * test's rows even though the database keeps rows between runs. The last test runs the
 * PortingKitBuild task through the Lab and checks the row that task logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SPOT.Automation.Common;
using Microsoft.SPOT.Automation.System.Common;
using Xunit;

namespace Tests.Automation005
{
    // Against the PostgreSQL server that .ci/run (or the README's setup) started and loaded.
    [Collection("lab")]
    public class DatabaseTests
    {
        readonly Lab lab;
        public DatabaseTests(Lab lab) { this.lab = lab; }

        /// <summary>
        /// Seeding from a GUID's hash gives each call its own sequence, even when two calls fall in
        /// the same clock tick. The range is 1,000,000 to 1,999,999,999.
        /// </summary>
        static int NewBuild() { return new Random(Guid.NewGuid().GetHashCode()).Next(1000000, 2000000000); }

        [Fact]
        public void BuildLoggerInsertsAndUpdatesTheTaskRow()
        {
            int build = NewBuild();
            var logger = new BuildLogger(build, "db-main", "Debug", "Database Task", "USB");
            var db = new SQLLogger();
            // The constructor alone has inserted the row, already in progress.
            LogTable row = db.Logs.Single(r => r.BuildNumber == build);
            Assert.Equal((int)Results.InProgress, row.ResultID);
            // The transport's row has the number that UpdateResult writes for it.
            Assert.Equal(2, row.TransportID);
            Assert.Equal("Database Task", row.Task.TaskName);

            DateTime end = new DateTime(2026, 12, 24, 10, 30, 0);
            logger.UpdateResult(Results.Fail, end, "/results/run.txt", 5, 2, 1, 1, 9, "serial");
            // A new SQLLogger for the second read, separate from the one that loaded the row
            // before the update.
            db = new SQLLogger();
            row = db.Logs.Single(r => r.BuildNumber == build);
            // UpdateResult's counts 5, 2, 1, 1, 9 land in pass, fail, skip, known-failure and
            // total, in that order. The transport "serial" gives 3 where "USB" gave 2.
            Assert.Equal(new[] { (int)Results.Fail, 5, 2, 1, 1, 9, 3 }, new[] { row.ResultID, row.PassCount, row.FailCount, row.SkipCount, row.KnownFailureCount, row.TotalTestCases, row.TransportID });
            Assert.Equal(end, row.TaskEnd);
            Assert.Equal("/results/run.txt", row.Link);
            Assert.Equal("db-main", row.Branch.Branch);
        }

        [Fact]
        public void TestBuildLoggerWritesTheTestTable()
        {
            int build = NewBuild();
            var logger = new TestBuildLogger(build, "db-main", "Test Task");
            logger.TotalTestCases = 12;
            logger.PassCount = 11;
            logger.UpdateResult(Results.Pass);
            var db = new SQLLogger();
            // TestBuildLogger writes its row to TestLogs and leaves Logs with no row for this
            // build.
            Assert.False(db.Logs.Any(r => r.BuildNumber == build));
            TestLogTable row = db.TestLogs.Single(r => r.BuildNumber == build);
            Assert.Equal(new[] { (int)Results.Pass, 11, 12 }, new[] { row.ResultID, row.PassCount, row.TotalTestCases });
            Assert.Equal("Test Task", row.Task.TaskName);
        }

        [Fact]
        public void RequesterSuiteMethodAndProfilerUpdates()
        {
            int build = NewBuild();
            string suite = "Suite-" + Guid.NewGuid().ToString("N"), results = "/results/" + build + "/results.htm";
            var logger = new BuildLogger(build, "db-main", "Debug", "Profiler Task", "USB");
            logger.BuildRequestor = "alice";
            logger.UpdateResult(Results.Pass, DateTime.Now, results, 2, 0, 0, 0, 2, "usb");
            logger.UpdateTestSuite(suite, "/tests/" + suite);
            logger.UpdateTestMethod(suite, "run.log", new ArrayList {
                new ProfilerTestMethod { TestMethod = "Suite.Fast", InclusiveTime = 100, ExclusiveTime = 40 },
                new ProfilerTestMethod { TestMethod = "Suite.Slow", InclusiveTime = 200, ExclusiveTime = 90 } });
            // The suite and its methods exist before the profiler data is written; that data then
            // links each method's times to this build's Logs row.
            logger.UpdateClrProfilerData(suite, "run.log", results);

            var db = new SQLLogger();
            int requestor = db.GetBuildRequestorID(build);
            Assert.Equal("alice", db.GetTable<RequestorTable>().Single(r => r.ID == requestor).Requestor);
            var suiteRow = db.GetTable<TestSuiteTable>().Single(r => r.Name == suite);
            Assert.Equal("/tests/" + suite, suiteRow.Location);
            int logId = db.Logs.Single(r => r.BuildNumber == build).ID;
            var methods = db.GetTable<TestMethodTable>().Where(m => m.SuiteID == suiteRow.ID).ToList();
            Assert.Equal(new[] { "Suite.Fast", "Suite.Slow" }, methods.Select(m => m.TestMethod).OrderBy(m => m));
            int slow = methods.Single(m => m.TestMethod == "Suite.Slow").ID;
            var data = db.GetTable<CLRProfilerDataTable>().Where(r => r.MethodId == slow).ToList();
            Assert.Equal(200, data.Single().InclusiveTime);
            Assert.Equal(logId, data.Single().LogId);

            // A second, slower run of the method against the first as its baseline.
            logger.UpdateTestMethod(suite, "run2.log", new ArrayList { new ProfilerTestMethod { TestMethod = "Suite.Slow", InclusiveTime = 260, ExclusiveTime = 90 } });
            // The first run's Slow row becomes the baseline and is submitted before the refresh.
            // Against a baseline of 200 the second run's 260 is flagged outside the range, while
            // the baseline run itself is not.
            db.GetTable<CLRProfilerBaselineTable>().InsertOnSubmit(new CLRProfilerBaselineTable { ClrProfilerRunId = data.Single().Id, MethodId = slow });
            db.SubmitChanges();
            logger.RefreshClrProfilerDataTable();
            var refreshed = new SQLLogger().GetTable<CLRProfilerDataTable>().Where(r => r.MethodId == slow).ToList();
            Assert.Equal(0, refreshed.Single(r => r.LogFile == "run.log").OutsideBaselineRange);
            Assert.Equal(1, refreshed.Single(r => r.LogFile == "run2.log").OutsideBaselineRange);
        }

        [Theory]
        [InlineData("true", "Logs")]
        public void PortingKitBuildLogsThroughTheChosenLogger(string production, string table)
        {
            // The remainder keeps the number below 900,000.
            int build = NewBuild() % 900000;
            var settings = new Dictionary<string, string> { { "ProductionLogger", production } };
            var run = new Run(lab, "PortingKitBuild", System.IO.Path.Combine(Lab.Samples, "PortingKitBuild.xml"), settings, build.ToString(), "main", System.IO.Path.Combine(Lab.Samples, "drop"));
            Assert.Contains("returned True", run.Output);
            var db = new SQLLogger();
            // Reads the same three columns from whichever table the case names; the one case here
            // uses Logs.
            var rows = table == "Logs"
                ? db.Logs.Where(r => r.BuildNumber == build).Select(r => new[] { r.ResultID, r.PassCount, r.FailCount }).ToList()
                : db.TestLogs.Where(r => r.BuildNumber == build).Select(r => new[] { r.ResultID, r.PassCount, r.FailCount }).ToList();
            // Fail, with two passes and one failure, matching the two Pass results and one Fail
            // result that the same sample drop gives in the PortingKitBuild test.
            Assert.Equal(new[] { (int)Results.Fail, 2, 1 }, rows.Single());
        }
    }
}
