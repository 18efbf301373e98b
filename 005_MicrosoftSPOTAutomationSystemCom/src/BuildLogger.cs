/*
 * Records one automation task at a time as a row in the database, through the SQLLogger data
 * context. Two entity objects, a LogTable row and a TestLogTable row, are kept in step by the
 * properties, and _debug picks which of the two is inserted. Initialize resolves names to ids and
 * inserts an InProgress row at once. The UpdateResult overloads change fields on the tracked
 * entity and submit them; when the result is final and a link is set, they first mail the rendered
 * report. TestBuildLogger sets _debug before Initialize, so its rows go to the test table and its
 * mail goes back to the current user.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Net;
using System.Collections;
using System.Management;

#region Constants
using Number = System.Int32;

#endregion Constants

namespace Microsoft.SPOT.Automation.System.Common
{
    public class BuildLogger
    {

        #region Members

        /// <summary>
        /// Created in Initialize; until then it is null, as are both entities.
        /// </summary>
        private SQLLogger db;
        /// <summary>
        /// Both entities are created together in LogNewTask and every setter writes to both, but
        /// only one is inserted; most getters read from _LogEntry.
        /// </summary>
        private LogTable _LogEntry;
        private TestLogTable _TestLogEntry;

        /// <summary>
        /// Must be set before Initialize, because the insert into the chosen table happens there.
        /// </summary>
        internal bool _debug = false;

        /// <summary>
        /// Stands in for a flavor or transport that a constructor does not take, and is resolved to
        /// an id like any other name.
        /// </summary>
        internal const string _None = "None";

        /// <summary>
        /// Set only after a successful send and not reset by LogNewTask, so one logger mails at
        /// most once.
        /// </summary>
        private bool _sentMail = false;

        #endregion Members

        #region Constructor

        public BuildLogger(int BuildNumber, string Branch, string Task)
        {
            Initialize(BuildNumber, Branch, _None, Task, _None, null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public BuildLogger(int BuildNumber, string Branch, string Flavor, string Task)
        {
            Initialize(BuildNumber, Branch, Flavor, Task, _None, null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public BuildLogger(int BuildNumber, string Branch, string Flavor, string Task, string Transport)
        {
            Initialize(BuildNumber, Branch, Flavor, Task, Transport, null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public BuildLogger(int BuildNumber, string Branch, string Flavor, string Task, string Transport, string Link,
            Results Result, DateTime TaskStart, Number PassCount, Number FailCount, Number SkipCount, Number KnownFailureCount, Number TotalTestCases)
        {
            Initialize(BuildNumber, Branch, Flavor, Task, Transport, Link, Result, TaskStart, PassCount, FailCount, SkipCount, KnownFailureCount, TotalTestCases);
        }

        //hidden constructor used by tests, but nothing else
        internal BuildLogger() { }

        #endregion Constructor

        #region Methods

        internal void Initialize(int BuildNumber, string Branch, string Flavor, string Task,
string Transport, string Link, Results Result, DateTime TaskStart, Number PassCount, Number FailCount, Number SkipCount, Number KnownFailureCount, Number TotalTestCases)
        {
            db = new SQLLogger();
            // The generated SQL is echoed to the console.
            db.Log = Console.Out;

            LogNewTask(BuildNumber, Branch, Flavor, Task, Transport, Link, Result, TaskStart, PassCount, FailCount, SkipCount, KnownFailureCount, TotalTestCases);
        }

        private void LogNewTask(int BuildNumber, int BranchID, int FlavorID, int TaskID,
            int TransportID, string Link, Results Result, DateTime TaskStart, Number PassCount, Number FailCount, Number SkipCount, Number KnownFailureCount, Number TotalTestCases)
        {
            // Fresh entities start a new row; from here on, the properties act on this row only.
            _LogEntry = new LogTable();
            _TestLogEntry = new TestLogTable();

            this.TaskStart = TaskStart;
            // The end time starts equal to the start time until an UpdateResult sets it.
            this.TaskEnd = TaskStart;
            this.Link = Link;
            this.Result = Result;
            this.PassCount = PassCount;
            this.SkipCount = SkipCount;
            this.FailCount = FailCount;
            this.KnownFailureCount = KnownFailureCount;
            this.TotalTestCases = TotalTestCases;

            this.BuildNumber = BuildNumber;

            this.BranchID = BranchID;

            this.FlavorID = FlavorID;

            this.TaskID = TaskID;

            this.TransportID = TransportID;

            // The machine id is looked up from the current machine's name, not passed in.
            this.MachineID = db.GetMachineID(Environment.MachineName);

            //let's see if we already have an id
            db.GetBuildRequestorID(BuildNumber);

            // Exactly one of the two entities is inserted, and the submit writes the row at once,
            // so an in-progress task is visible in the database.
            if (_debug)
                db.TestLogs.InsertOnSubmit(_TestLogEntry);
            else
                db.Logs.InsertOnSubmit(_LogEntry);
            db.SubmitChanges();
        }

        public void LogNewTask(int BuildNumber, string Branch, string Flavor, string Task,
            string Transport, string Link, Results Result, DateTime TaskStart, Number PassCount, Number FailCount, Number SkipCount, Number KnownFailureCount, Number TotalTestCases)
        {
            // Each name is turned into an id through the data context before the id overload runs.
            LogNewTask(BuildNumber, db.GetBranchID(Branch), db.GetFlavorID(Flavor), db.GetTaskID(Task), db.GetTransportID(Transport),
                  Link, Result, TaskStart, PassCount, FailCount, SkipCount, KnownFailureCount, TotalTestCases);
        }

        public void LogNewTask(string Task)
        {
            // The build, branch, flavor and transport ids are read from the current row before
            // LogNewTask replaces the entities, so the new task row keeps them.
            LogNewTask(this.BuildNumber, this.BranchID, this.FlavorID, db.GetTaskID(Task), this.TransportID,
                null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public void UpdateResult(Results Result, DateTime TaskEnd, string Link,
            Number PassCount, Number FailCount, Number SkipCount, Number KnownFailureCount, Number TotalTestCases, string transport)
        {
            this.PassCount = PassCount;
            this.SkipCount = SkipCount;
            this.FailCount = FailCount;
            this.KnownFailureCount = KnownFailureCount;
            this.TotalTestCases = TotalTestCases;
            this.Link = Link;
            this.TaskEnd = TaskEnd;
            this.Result = Result;
            // The transport goes through the fixed numbers of the private Transport enum here,
            // while the constructors look it up with db.GetTransportID.
            this.TransportID = GetTransportId(transport);
            UpdateResult();
        }

        public void UpdateResult(Results Result, string Link)
        {
            this.Link = Link;
            UpdateResult(Result);
        }

        public void UpdateResult(Results Result)
        {
            this.Result = Result;
            // Setting a result through this overload also stamps the end time with the current
            // time.
            this.TaskEnd = DateTime.Now;
            UpdateResult();
        }

        public void UpdateResult()
        {
            // Mail goes out only for a final Pass or Fail with a link set and none sent yet; other
            // results just submit. SendMail catches its own errors, so the submit still runs.
            if (!_sentMail && (Result == Results.Fail || Result == Results.Pass) && Link != null)
            {
                SendMail();
            }
            db.SubmitChanges();
        }

        private void SendMail()
        {
            // Up to three send attempts, one second apart.
            const int _maxRetry = 3;

            try
            {
                string stuffToMail = null;
                // The extension is compared in lower case, so "Report.XML" matches ".xml".
                switch (Path.GetExtension(Link).ToLower())
                {
                    case ".xml":
                        stuffToMail = TransformXML(Link);
                        break;
                    case ".htm":
                    case ".html":
                        // The link must be an absolute URI; LocalPath turns a file URI into the
                        // disk path that is read.
                        Uri theUrl = new Uri(Link);
                        using (StreamReader reader = new StreamReader(theUrl.LocalPath))
                        {
                            stuffToMail = reader.ReadToEnd();
                        }
                        break;
                    default:
                        // With no body built, nothing is sent and _sentMail stays false, so a
                        // later final UpdateResult tries again.
                        LogUtil.WriteError(LogFactory.GetLog("Build Logger"), String.Format("Invalid uri type: {0}", Link), new ArgumentException("URI must be either xml or html", "uri"));
                        break;
                }

                if (stuffToMail != null)
                {
                    MailMessage mailMessage = new MailMessage();

                    if (_debug)
                    {
                        // In debug mode, both the sender and the only recipient are built from the
                        // current user name.
                        mailMessage.From = new MailAddress(String.Format("{0}@mail.example", Environment.UserName));
                        mailMessage.To.Add(mailMessage.From);
                    }
                    else
                    {
                        mailMessage.From = new MailAddress(@"build-results@mail.example");
                        mailMessage.To.Add(@"build-results@mail.example");

                        // A failure adds a second recipient and appends a link to the online log.
                        if (Result == Results.Fail)
                        {
                            mailMessage.To.Add(@"build-failures@mail.example");
                            stuffToMail += String.Format("*** Results may be incomplete.  See <a href={0}>online log</a> for latest results.",
                                                      Link);
                        }
                    }


                    // Task and branch names come through the associations of the inserted entity,
                    // e.g. "Build Result: Pass - Main - 1234".
                    mailMessage.Subject = String.Format("{0} Result: {1} - {2} - {3}",
                                              TaskName, Result, BranchName, BuildNumber);
                    mailMessage.Body = stuffToMail;
                    mailMessage.IsBodyHtml = true;

                    SmtpClient client = new SmtpClient("smtphost");

                    // Authenticates as the security context the process runs under.
                    client.Credentials = CredentialCache.DefaultNetworkCredentials;

                    //try at least 3 times, in case sending fails
                    for (int i = 0; i < _maxRetry; i++)
                    {
                        try
                        {
                            client.Send(mailMessage);
                            _sentMail = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            LogUtil.WriteError(LogFactory.GetLog("Build Logger"), String.Format("SendMail failure from {0}", mailMessage.From.Address), e);
                            global::System.Threading.Thread.Sleep(1000);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any error while building the report is logged and not thrown, so the caller's
                // submit still runs.
                LogUtil.WriteError(LogFactory.GetLog("Build Logger"), String.Format("Uncaught exception in SendMail: {0}", e.Message), e);
            }
        }

        private string TransformXML(string uri)
        {
            using (XmlReader x = XmlReader.Create(uri))
            {
                //find xsl
                string xslt = null;
                string outputString = null;

                // The scan stops at the first xml-stylesheet processing instruction.
                while (x.Read())
                {
                    if (x.NodeType == XmlNodeType.ProcessingInstruction && x.Name.ToLower() == "xml-stylesheet")
                    {
                        //xslt=value contains the xsl we're looking for
                        int linkStartIndex = x.Value.IndexOf("href") + 6;
                        int linkLength = x.Value.IndexOf('\'', linkStartIndex) - linkStartIndex;

                        xslt = x.Value.Substring(linkStartIndex, linkLength);

                        break;
                    }
                }

                if (xslt == null)
                {
                    LogUtil.WriteError(LogFactory.GetLog("Build Logger"), String.Format("No xsl found in xml: {0}", uri), new ArgumentException("No xsl found in xml URI", "uri"));
                }
                else
                {
                    //resolve stylesheet
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(xslt);

                    //transform
                    using (StringWriter output = new StringWriter())
                    {
                        XmlTextWriter writer = new XmlTextWriter(output);
                        // The transform reads from the same reader, which the scan left at the
                        // stylesheet instruction, ahead of the root element.
                        transform.Transform(x, writer);
                        x.Close();

                        //unmarshal
                        outputString = output.GetStringBuilder().ToString();
                    }
                }
                // Null when no stylesheet was found, and SendMail then sends nothing.
                return outputString;
            }
        }


        public void UpdateTestSuite(string name, string location)
        {
            // Owners default to empty strings.
            this.UpdateTestSuite(name, location, String.Empty, String.Empty, String.Empty);
        }

        public void UpdateTestSuite(string name, string location, string testOwner, string devOwner, string pmOwner)
        {
            this.db.UpdateTestSuite(name, location, testOwner, devOwner, pmOwner);
        }

        public void UpdateTestMethod(String suiteName, String logFile, ArrayList profTestMethodInfo)
        {
            this.db.UpdateTestMethod(suiteName, logFile, profTestMethodInfo);
        }

        public void UpdateClrProfilerData(String testSuite, String logFile, String resultsPath)
        {
            this.db.UpdateClrProfilerData(testSuite, logFile, resultsPath);
        }

        public void RefreshClrProfilerDataTable()
        {
            this.db.RefreshClrProfilerDataTable();
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// The values run from Emulator = 1 through None = 5.
        /// </summary>
        private enum Transport
        {
            Emulator = 1,
            USB,
            Serial,
            Network,
            None
        }

        /// <summary>
        /// This and the id properties below write both entities but read only _LogEntry.
        /// </summary>
        private int BuildNumber
        {
            set
            {
                this._LogEntry.BuildNumber = value;
                this._TestLogEntry.BuildNumber = value;
            }
            get
            {
                return this._LogEntry.BuildNumber;
            }
        }

        private int BranchID
        {
            set
            {
                this._LogEntry.BranchID = value;
                this._TestLogEntry.BranchID = value;
            }
            get
            {
                return this._LogEntry.BranchID;
            }
        }

        private int FlavorID
        {
            set
            {
                this._LogEntry.FlavorID = value;
                this._TestLogEntry.FlavorID = value;
            }
            get
            {
                return this._LogEntry.FlavorID;
            }
        }

        private int TaskID
        {
            set
            {
                this._LogEntry.TaskID = value;
                this._TestLogEntry.TaskID = value;
            }
            get
            {
                return this._LogEntry.TaskID;
            }
        }

        private int TransportID
        {
            set
            {
                this._LogEntry.TransportID = value;
                this._TestLogEntry.TransportID = value;
            }
            get
            {
                return this._LogEntry.TransportID;
            }
        }

        private int MachineID
        {
            set
            {
                this._LogEntry.MachineID = value;
                this._TestLogEntry.MachineID = value;
            }
            get
            {
                return this._LogEntry.MachineID;
            }
        }

        private string TaskName
        {
            get
            {
                // Reads through the association of whichever entity _debug says was inserted.
                return _debug ? this._TestLogEntry.Task.TaskName : this._LogEntry.Task.TaskName;
            }
        }

        private string BranchName
        {
            get
            {
                return _debug ? this._TestLogEntry.Branch.Branch : this._LogEntry.Branch.Branch;
            }
        }

        private int GetTransportId(string transport)
        {
            // Null, empty and unknown names all map to None (5); matching ignores case, e.g. "USB"
            // gives 2.
            if (String.IsNullOrEmpty(transport))
            {
                return (int)Transport.None;
            }
            switch (transport.ToLower())
            {
                case "emulator":
                    return (int)Transport.Emulator;
                case "usb":
                    return (int)Transport.USB;
                case "serial":
                    return (int)Transport.Serial;
                case "network":
                    return (int)Transport.Network;
                default:
                    return (int)Transport.None;
            }
        }

        public Results Result
        {
            set
            {
                // The enum is stored as its integer ResultID and cast back on read.
                this._LogEntry.ResultID = (int)value;
                this._TestLogEntry.ResultID = (int)value;
            }
            get
            {
                return (Results)this._LogEntry.ResultID;
            }
        }

        public DateTime TaskStart
        {
            set
            {
                this._LogEntry.TaskStart = value;
                this._TestLogEntry.TaskStart = value;
            }
            get
            {
                return this._LogEntry.TaskStart;
            }
        }

        public DateTime TaskEnd
        {
            set
            {
                this._LogEntry.TaskEnd = value;
                this._TestLogEntry.TaskEnd = value;
            }
            get
            {
                return this._LogEntry.TaskEnd;
            }
        }

        public string Link
        {
            set
            {
                this._LogEntry.Link = value;
                this._TestLogEntry.Link = value;
            }
            get
            {
                return this._LogEntry.Link;
            }
        }

        public Number PassCount
        {
            set
            {
                this._LogEntry.PassCount = value;
                this._TestLogEntry.PassCount = value;
            }
            get
            {
                return this._LogEntry.PassCount;
            }
        }

        public Number FailCount
        {
            set
            {
                this._LogEntry.FailCount = value;
                this._TestLogEntry.FailCount = value;
            }
            get
            {
                return this._LogEntry.FailCount;
            }
        }

        public Number SkipCount
        {
            set
            {
                this._LogEntry.SkipCount = value;
                this._TestLogEntry.SkipCount = value;
            }
            get
            {
                return this._LogEntry.SkipCount;
            }
        }

        public Number KnownFailureCount
        {
            set
            {
                this._LogEntry.KnownFailureCount = value;
                this._TestLogEntry.KnownFailureCount = value;
            }
            get
            {
                return this._LogEntry.KnownFailureCount;
            }
        }

        public Number TotalTestCases
        {
            set
            {
                this._LogEntry.TotalTestCases = value;
                this._TestLogEntry.TotalTestCases = value;
            }
            get
            {
                return this._LogEntry.TotalTestCases;
            }
        }

        public string BuildRequestor
        {
            set
            {
                // Write-only; it goes straight to the database under the current build number
                // instead of through the entities.
                db.SetBuildRequestorID(BuildNumber, value);
            }
        }

        #endregion Properties
    }

    public class TestBuildLogger : BuildLogger
    {
        public TestBuildLogger(int BuildNumber, string Branch, string Task)
        {
            // Set before Initialize so that the insert and any later mail take the debug path.
            _debug = true;
            Initialize(BuildNumber, Branch, _None, Task, _None, null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public TestBuildLogger(int BuildNumber, string Branch, string Flavor, string Task)
        {
            _debug = true;
            Initialize(BuildNumber, Branch, Flavor, Task, _None, null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public TestBuildLogger(int BuildNumber, string Branch, string Flavor, string Task, string Transport)
        {
            _debug = true;
            Initialize(BuildNumber, Branch, Flavor, Task, Transport, null, Results.InProgress, DateTime.Now, 0, 0, 0, 0, 0);
        }

        public TestBuildLogger(int BuildNumber, string Branch, string Flavor, string Task, string Transport, string Link,
            Results Result, DateTime TaskStart, Number PassCount, Number FailCount, Number SkipCount, Number KnownFailureCount, Number TotalTestCases)
        {
            _debug = true;
            Initialize(BuildNumber, Branch, Flavor, Task, Transport, Link, Result, TaskStart, PassCount, FailCount, SkipCount, KnownFailureCount, TotalTestCases);
        }
    }
}
