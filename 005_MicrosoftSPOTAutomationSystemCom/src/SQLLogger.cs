/*
 * The automation log database, a LINQ to SQL DataContext. The connection string is the setting
 * SQLLoggerConnection; the server is PostgreSQL, reached through Npgsql. LINQ to SQL writes
 * SQL Server's dialect, so PostgreSqlConnection turns each command into PostgreSQL's before it runs.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Each Get...ID method looks up a name and inserts it when it is missing. The Update...
    /// methods feed the profiler tables in the order SetupAutomationRunMachine.RunTests calls them:
    /// suite, methods, link to the logged task, then RefreshClrProfilerDataTable.
    /// </summary>
    public class SQLLogger : DataContext
    {
        /// <summary>
        /// Reading MainProject loads the settings project on first use. The Npgsql connection is
        /// wrapped so that every command LINQ to SQL builds passes through Translate.
        /// </summary>
        public SQLLogger()
            : base(new PostgreSqlConnection(new NpgsqlConnection(
                ProjectLoader.MainProject.GetEvaluatedProperty("SQLLoggerConnection"))))
        {
        }

        /// <summary>
        /// GetTable returns the context's table for the mapped type; queries on it run only when
        /// enumerated.
        /// </summary>
        public Table<LogTable> Logs { get { return GetTable<LogTable>(); } }

        public Table<TestLogTable> TestLogs { get { return GetTable<TestLogTable>(); } }

        public int GetMachineID(string machine)
        {
            MachineTable row = GetTable<MachineTable>().FirstOrDefault(r => r.MachineName == machine);
            // The first row with the name wins. With none, Add inserts and submits at once so the
            // generated ID can be returned.
            return row != null ? row.ID : Add(new MachineTable { MachineName = machine }).ID;
        }

        public int GetBranchID(string branch)
        {
            BranchTable row = GetTable<BranchTable>().FirstOrDefault(r => r.Branch == branch);
            return row != null ? row.ID : Add(new BranchTable { Branch = branch }).ID;
        }

        public int GetFlavorID(string flavor)
        {
            FlavorTable row = GetTable<FlavorTable>().FirstOrDefault(r => r.Flavor == flavor);
            return row != null ? row.ID : Add(new FlavorTable { Flavor = flavor }).ID;
        }

        /// <summary>
        /// Same lookup-or-insert as GetMachineID, keyed by the task's name.
        /// </summary>
        public int GetTaskID(string task)
        {
            TaskTable row = GetTable<TaskTable>().FirstOrDefault(r => r.TaskName == task);
            return row != null ? row.ID : Add(new TaskTable { TaskName = task }).ID;
        }

        public int GetTransportID(string transport)
        {
            TransportTable row = GetTable<TransportTable>().FirstOrDefault(r => r.Transport == transport);
            return row != null ? row.ID : Add(new TransportTable { Transport = transport }).ID;
        }

        /// <summary>
        /// The requester recorded for the build, or 0 when there is none.
        /// </summary>
        public int GetBuildRequestorID(int buildNumber)
        {
            BuildRequestorTable row = GetTable<BuildRequestorTable>().FirstOrDefault(r => r.BuildNumber == buildNumber);
            // 0 stands for no requester. Otherwise the value is the Requestors row's ID, not the
            // requester's name.
            return row != null ? row.RequestorID : 0;
        }

        public void SetBuildRequestorID(int buildNumber, string requestor)
        {
            // The requester's Requestors row comes first, so its ID exists before a build row
            // refers to it.
            RequestorTable requestorRow = GetTable<RequestorTable>().FirstOrDefault(r => r.Requestor == requestor)
                ?? Add(new RequestorTable { Requestor = requestor });
            // A new build row is created already pointing at the requester. An existing row is
            // kept and has its RequestorID overwritten on the next line.
            BuildRequestorTable row = GetTable<BuildRequestorTable>().FirstOrDefault(r => r.BuildNumber == buildNumber)
                ?? Add(new BuildRequestorTable { BuildNumber = buildNumber, RequestorID = requestorRow.ID });
            row.RequestorID = requestorRow.ID;
            // Writes the overwritten RequestorID; for a row just added there is no change left to
            // write.
            SubmitChanges();
        }

        /// <summary>
        /// Adds the suite, or updates the location and owners of a known one.
        /// </summary>
        public void UpdateTestSuite(string name, string location, string testOwner, string devOwner, string pmOwner)
        {
            TestSuiteTable suite = GetTable<TestSuiteTable>().FirstOrDefault(r => r.Name == name);
            if (suite == null)
            {
                // The new suite is only queued, so the columns set below go out in the same INSERT
                // at SubmitChanges.
                suite = new TestSuiteTable { Name = name };
                GetTable<TestSuiteTable>().InsertOnSubmit(suite);
            }
            suite.Location = location;
            suite.TestOwner = testOwner;
            suite.DevOwner = devOwner;
            suite.PMOwner = pmOwner;
            SubmitChanges();
        }

        /// <summary>
        /// Records the profiler times of the suite's methods (ProfilerTestMethod items) as rows of
        /// ClrProfilerData for the log file, adding methods that are new.
        /// </summary>
        public void UpdateTestMethod(string suiteName, string logFile, ArrayList profTestMethodInfo)
        {
            // Added at once rather than queued, because the method lookups below need suite.ID.
            TestSuiteTable suite = GetTable<TestSuiteTable>().FirstOrDefault(r => r.Name == suiteName)
                ?? Add(new TestSuiteTable { Name = suiteName });
            // Each ArrayList item must be a ProfilerTestMethod; the foreach cast throws on
            // anything else.
            foreach (ProfilerTestMethod method in profTestMethodInfo)
            {
                // A method is matched by suite and name together. A new one is added at once so
                // its ID can go into the profiler row.
                TestMethodTable methodRow = GetTable<TestMethodTable>().FirstOrDefault(r => r.SuiteID == suite.ID && r.TestMethod == method.TestMethod)
                    ?? Add(new TestMethodTable { SuiteID = suite.ID, TestMethod = method.TestMethod });
                // Profiler rows are only queued. They reach the database with the next
                // SubmitChanges, which may be an Add for a later method rather than the call
                // below.
                GetTable<CLRProfilerDataTable>().InsertOnSubmit(new CLRProfilerDataTable { MethodId = methodRow.ID, LogFile = logFile,
                    InclusiveTime = method.InclusiveTime, ExclusiveTime = method.ExclusiveTime });
            }
            SubmitChanges();
        }

        /// <summary>
        /// Links the suite's profiler rows of the log file that are not linked yet to the newest
        /// logged task whose link is the results page, in Logs or TestLogs, whichever its logger
        /// wrote (one sequence numbers the rows of both).
        /// </summary>
        public void UpdateClrProfilerData(string testSuite, string logFile, string resultsPath)
        {
            // Casting to int? makes Max return null when no row matches, and ?? 0 turns that into
            // 0. Example: Logs rows 118 and 120 with the path and none in TestLogs give 120.
            int logId = Math.Max(Logs.Where(r => r.Link == resultsPath).Max(r => (int?)r.ID) ?? 0,
                TestLogs.Where(r => r.Link == resultsPath).Max(r => (int?)r.ID) ?? 0);
            TestSuiteTable suite = GetTable<TestSuiteTable>().FirstOrDefault(r => r.Name == testSuite);
            // With no logged task for the page, or an unknown suite, nothing is linked.
            if (logId == 0 || suite == null)
            {
                return;
            }
            // LogId 0 marks profiler rows not linked yet. Rows of the same log file that belong to
            // other suites are skipped by the check below.
            foreach (CLRProfilerDataTable row in GetTable<CLRProfilerDataTable>().Where(r => r.LogFile == logFile && r.LogId == 0))
            {
                if (GetTable<TestMethodTable>().Any(m => m.ID == row.MethodId && m.SuiteID == suite.ID))
                {
                    // Only tracked here; the one SubmitChanges after the loop writes every link.
                    row.LogId = logId;
                }
            }
            SubmitChanges();
        }

        /// <summary>
        /// Marks each profiler row whose inclusive time is more than 10% away from the baseline
        /// run of its method.
        /// </summary>
        public void RefreshClrProfilerDataTable()
        {
            // ToList reads every baseline before the loop runs its own queries.
            foreach (CLRProfilerBaselineTable baseline in GetTable<CLRProfilerBaselineTable>().ToList())
            {
                // First throws when the baseline's run row is missing.
                CLRProfilerDataTable baselineRun = GetTable<CLRProfilerDataTable>().First(r => r.Id == baseline.ClrProfilerRunId);
                foreach (CLRProfilerDataTable row in GetTable<CLRProfilerDataTable>().Where(r => r.MethodId == baseline.MethodId))
                {
                    // Ten times the difference is compared with the baseline time, meaning more
                    // than 10%. With a baseline of 200, a time of 225 gives 250 > 200 and marks 1,
                    // while 220 gives 200, not greater, and marks 0.
                    row.OutsideBaselineRange = Math.Abs(row.InclusiveTime - baselineRun.InclusiveTime) * 10 > baselineRun.InclusiveTime ? 1 : 0;
                }
            }
            SubmitChanges();
        }

        /// <summary>
        /// Inserts and submits right away, which fills the row's generated ID. It also writes any
        /// other changes pending in the context.
        /// </summary>
        private T Add<T>(T row) where T : class
        {
            GetTable<T>().InsertOnSubmit(row);
            SubmitChanges();
            return row;
        }
    }

    /// <summary>
    /// Hands LINQ to SQL's commands to a PostgreSQL connection in PostgreSQL's dialect: [name]
    /// becomes "name", TOP (n) becomes LIMIT n, and the identity of an insert is read with lastval().
    /// </summary>
    internal class PostgreSqlConnection : DbConnection
    {
        /// <summary>
        /// The Npgsql connection that does the work. Members forward to it, except the two
        /// factories, which wrap what it returns.
        /// </summary>
        private readonly DbConnection m_Connection;

        public PostgreSqlConnection(DbConnection connection)
        {
            m_Connection = connection;
        }

        public override string ConnectionString { get { return m_Connection.ConnectionString; } set { m_Connection.ConnectionString = value; } }
        public override string Database { get { return m_Connection.Database; } }
        public override string DataSource { get { return m_Connection.DataSource; } }
        public override string ServerVersion { get { return m_Connection.ServerVersion; } }
        public override ConnectionState State { get { return m_Connection.State; } }
        public override void ChangeDatabase(string databaseName) { m_Connection.ChangeDatabase(databaseName); }
        public override void Close() { m_Connection.Close(); }
        public override void Open() { m_Connection.Open(); }

        /// <summary>
        /// The inner transaction is wrapped so that a command given it can hand the Npgsql
        /// transaction on to the Npgsql command.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new Transaction(m_Connection.BeginTransaction(isolationLevel), this);
        }

        protected override DbCommand CreateDbCommand()
        {
            // Wrapping each command is what routes CommandText through Translate.
            return new Command(m_Connection.CreateCommand(), this);
        }

        /// <summary>
        /// Example: SELECT TOP (1) [t0].[ID] FROM [Branches] AS [t0] becomes SELECT "t0"."ID" FROM
        /// "Branches" AS "t0" LIMIT 1.
        /// </summary>
        internal static string Translate(string sql)
        {
            // The identity query after an insert, together with the whitespace before it, becomes
            // a separate statement that reads lastval(), the value a sequence last handed out in
            // this session.
            sql = Regex.Replace(sql, @"\s*SELECT CONVERT\(Int,SCOPE_IDENTITY\(\)\)", ";\nSELECT CAST(lastval() AS int)");
            // Every bracketed name becomes a quoted identifier, which PostgreSQL also keeps in its
            // exact case.
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\"");
            // Anchored at the start, so only a leading TOP is rewritten; a TOP inside a subquery
            // stays as it is.
            Match top = Regex.Match(sql, @"^SELECT TOP \((\d+)\) ");
            if (top.Success)
            {
                // LIMIT goes at the very end of the text, after any ORDER BY.
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            }
            return sql;
        }

        private class Transaction : DbTransaction
        {
            /// <summary>
            /// Internal so that Command can pass the Npgsql transaction to the inner command.
            /// </summary>
            internal readonly DbTransaction m_Transaction;
            private readonly DbConnection m_Owner;

            public Transaction(DbTransaction transaction, DbConnection owner)
            {
                m_Transaction = transaction;
                m_Owner = owner;
            }

            /// <summary>
            /// Reports the wrapper, not the Npgsql connection, as its connection.
            /// </summary>
            protected override DbConnection DbConnection { get { return m_Owner; } }
            public override IsolationLevel IsolationLevel { get { return m_Transaction.IsolationLevel; } }
            public override void Commit() { m_Transaction.Commit(); }
            public override void Rollback() { m_Transaction.Rollback(); }
        }

        private class Command : DbCommand
        {
            private readonly DbCommand m_Command;
            private DbConnection m_Owner;
            private DbTransaction m_Transaction;

            public Command(DbCommand command, DbConnection owner)
            {
                m_Command = command;
                m_Owner = owner;
            }

            /// <summary>
            /// The text is translated when set, so reading it back gives the PostgreSQL form.
            /// </summary>
            public override string CommandText { get { return m_Command.CommandText; } set { m_Command.CommandText = Translate(value); } }
            public override int CommandTimeout { get { return m_Command.CommandTimeout; } set { m_Command.CommandTimeout = value; } }
            public override CommandType CommandType { get { return m_Command.CommandType; } set { m_Command.CommandType = value; } }
            /// <summary>
            /// Kept here only and not passed to the inner command.
            /// </summary>
            public override bool DesignTimeVisible { get; set; }
            public override UpdateRowSource UpdatedRowSource { get { return m_Command.UpdatedRowSource; } set { m_Command.UpdatedRowSource = value; } }
            /// <summary>
            /// Changes only the connection that is reported; the inner command keeps the Npgsql
            /// connection it was created on.
            /// </summary>
            protected override DbConnection DbConnection { get { return m_Owner; } set { m_Owner = value; } }
            protected override DbParameterCollection DbParameterCollection { get { return m_Command.Parameters; } }

            protected override DbTransaction DbTransaction
            {
                get { return m_Transaction; }
                set
                {
                    m_Transaction = value;
                    // The cast requires a transaction made by PostgreSqlConnection's
                    // BeginDbTransaction. Null clears the inner command's transaction too.
                    m_Command.Transaction = value == null ? null : ((Transaction)value).m_Transaction;
                }
            }

            public override void Cancel() { m_Command.Cancel(); }
            /// <summary>
            /// Parameters come from, and go into, the inner command, so Translate never sees them.
            /// </summary>
            protected override DbParameter CreateDbParameter() { return m_Command.CreateParameter(); }
            /// <summary>
            /// Runs the text as already translated when CommandText was set.
            /// </summary>
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return m_Command.ExecuteReader(behavior); }
            public override int ExecuteNonQuery() { return m_Command.ExecuteNonQuery(); }
            public override object ExecuteScalar() { return m_Command.ExecuteScalar(); }
            public override void Prepare() { m_Command.Prepare(); }
        }
    }
}
