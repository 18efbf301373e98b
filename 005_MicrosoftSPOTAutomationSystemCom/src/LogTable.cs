/*
 * LINQ to SQL mappings of the task log tables (Logs, and TestLogs for TestBuildLogger), the name
 * tables they point at (Branches, Flavors), the build requesters, and the test suites and methods
 * that the profiler data refers to.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// One logged task. Rows are only ever changed through the logger that inserted them, so
    /// updates check the key alone.
    /// </summary>
    [Table(Name = "Logs")]
    public class LogTable
    {
        /// <summary>
        /// Holds the identity. It stays 0 until LINQ to SQL writes the generated value here on
        /// insert, because the getter-only ID property cannot be set.
        /// </summary>
        internal int _ID = 0;
        /// <summary>
        /// Deferred reference to the TaskTable row that TaskID names, loaded when Task is first
        /// read.
        /// </summary>
        private EntityRef<TaskTable> _Task;
        private EntityRef<BranchTable> _Branch;

        /// <summary>
        /// Storage points LINQ to SQL at _ID, so the getter-only ID can still be filled.
        /// IsDbGenerated leaves ID out of the INSERT and reads the new value back after
        /// SubmitChanges.
        /// </summary>
        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        [Column(UpdateCheck = UpdateCheck.Never)] public int BuildNumber { get; set; }
        /// <summary>
        /// Key of the Branches row, which the Branch association below follows.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public int BranchID { get; set; }
        /// <summary>
        /// Key of the Flavors row, as SQLLogger.GetFlavorID returns it. No association is mapped
        /// for it, so it is read only as a number.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public int FlavorID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int TaskID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int TransportID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int MachineID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int ResultID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int PassCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int FailCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int SkipCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int KnownFailureCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int TotalTestCases { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime TaskStart { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime TaskEnd { get; set; }
        /// <summary>
        /// SQLLogger.UpdateClrProfilerData finds the newest task of a results page by comparing
        /// this column with the page's path.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public string Link { get; set; }

        /// <summary>
        /// ThisKey names the foreign key on this side. With OtherKey left out, LINQ to SQL matches
        /// it against TaskTable's primary key.
        /// </summary>
        [Association(Storage = "_Task", ThisKey = "TaskID")]
        public TaskTable Task
        {
            // Reading loads the task row on first use when the row came from a context with
            // deferred loading.
            get { return this._Task.Entity; }
            set { this._Task.Entity = value; }
        }

        [Association(Storage = "_Branch", ThisKey = "BranchID")]
        public BranchTable Branch
        {
            get { return this._Branch.Entity; }
            set { this._Branch.Entity = value; }
        }
    }

    /// <summary>
    /// One task logged by TestBuildLogger, with the columns of LogTable. Rows are only ever changed through the logger that inserted them, so
    /// updates check the key alone.
    /// </summary>
    [Table(Name = "TestLogs")]
    public class TestLogTable
    {
        /// <summary>
        /// Filled the same way as LogTable._ID: LINQ to SQL writes the generated identity here
        /// through Storage.
        /// </summary>
        internal int _ID = 0;
        private EntityRef<TaskTable> _Task;
        private EntityRef<BranchTable> _Branch;

        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        /// <summary>
        /// These columns repeat LogTable's. SQLLogger.UpdateClrProfilerData reads Link and ID from
        /// both tables the same way, then takes the larger ID.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public int BuildNumber { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int BranchID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int FlavorID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int TaskID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int TransportID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int MachineID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int ResultID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int PassCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int FailCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int SkipCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int KnownFailureCount { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int TotalTestCases { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime TaskStart { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime TaskEnd { get; set; }
        /// <summary>
        /// Compared with a results path, as in Logs, to find the task that a profiler run belongs
        /// to.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public string Link { get; set; }

        /// <summary>
        /// Same mapping as LogTable.Task: TaskID is matched against TaskTable's primary key.
        /// </summary>
        [Association(Storage = "_Task", ThisKey = "TaskID")]
        public TaskTable Task
        {
            get { return this._Task.Entity; }
            set { this._Task.Entity = value; }
        }

        [Association(Storage = "_Branch", ThisKey = "BranchID")]
        public BranchTable Branch
        {
            get { return this._Branch.Entity; }
            set { this._Branch.Entity = value; }
        }
    }

    /// <summary>
    /// Name table. GetBranchID inserts a row here only when no row has the name, then returns its
    /// ID for the log's BranchID.
    /// </summary>
    [Table(Name = "Branches")]
    public class BranchTable
    {
        internal int _ID = 0;

        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        /// <summary>
        /// Mapped to a column also named Branch. With no UpdateCheck set, an update compares it
        /// too.
        /// </summary>
        [Column]
        public string Branch { get; set; }
    }

    /// <summary>
    /// Same lookup-or-insert scheme as Branches, through GetFlavorID.
    /// </summary>
    [Table(Name = "Flavors")]
    public class FlavorTable
    {
        internal int _ID = 0;

        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        [Column]
        public string Flavor { get; set; }
    }

    /// <summary>
    /// Who requested a build: a build number and the Requestors row of its requester.
    /// </summary>
    [Table(Name = "BuildRequestors")]
    public class BuildRequestorTable
    {
        internal int _ID = 0;

        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        /// <summary>
        /// SQLLogger looks up a build's requester by this number and takes the first matching row.
        /// </summary>
        [Column]
        public int BuildNumber { get; set; }

        /// <summary>
        /// ID of a Requestors row, not the requester's name. GetBuildRequestorID returns it, or 0
        /// when the build has no row.
        /// </summary>
        [Column]
        public int RequestorID { get; set; }
    }

    /// <summary>
    /// UpdateTestSuite and UpdateTestMethod find suites by Name and insert one when none matches.
    /// </summary>
    [Table(Name = "TestSuites")]
    public class TestSuiteTable
    {
        internal int _ID = 0;

        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        [Column] public string Name { get; set; }
        /// <summary>
        /// Overwritten on every UpdateTestSuite call, as are the three owner columns.
        /// UpdateTestMethod adds suites with only the name set.
        /// </summary>
        [Column] public string Location { get; set; }
        [Column] public string TestOwner { get; set; }
        [Column] public string DevOwner { get; set; }
        [Column] public string PMOwner { get; set; }
    }

    /// <summary>
    /// A test method of a suite, as the profiler names it (testinstance.testmethod).
    /// </summary>
    [Table(Name = "TestMethods")]
    public class TestMethodTable
    {
        internal int _ID = 0;

        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID { get { return _ID; } }

        /// <summary>
        /// ID of the owning TestSuiteTable row. A method is looked up by this and its name
        /// together, so two suites can each hold a method of the same name.
        /// </summary>
        [Column] public int SuiteID { get; set; }
        [Column] public string TestMethod { get; set; }
    }
}
