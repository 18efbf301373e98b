/*
 * Serializable record of one suite's outcome, which RunTestsLoader.GetTestSuiteList fills by
 * copying the runner's result properties one by one. Its defaults match the fallbacks that method
 * uses: empty counts of 0, a start of 1900-01-01 and an end at the time of construction.
 */
using System;
using System.Collections;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    ///Class that contains all the information that is
    ///necessary for a test suite that was run.
    ///Each test suite can really have many test cases.
    /// </summary>
    [Serializable]
    internal class TestSuite
    {
        /// <summary>
        /// string name of the module - from wtt i think
        /// </summary>
        private String m_testSuiteName = null;

        /// <summary>
        /// owner
        /// </summary>
        private String m_testSuiteOwner = null;

        /// <summary>
        /// string location - where is the binary located (if store)
        /// </summary>
        private String m_testSuiteLocation = null;

        /// <summary>
        /// store the module's exe location
        /// </summary>
        private String m_testSuiteExeLocation = null;

        /// <summary>
        /// string pass/fail
        /// </summary>
        private String m_testSuiteResult = null;

        /// <summary>
        /// log file from target, using csitool.exe -- retail
        /// dbg stream
        /// </summary>
        private String m_testSuiteLogFile = null;

        /// <summary>
        /// test start time
        /// </summary>
        private DateTime m_testSuiteStartTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// test end time
        /// </summary>
        private DateTime m_testSuiteEndTime = DateTime.Now;

        /// <summary>
        /// are we done, or still working - did we time out
        /// </summary>
        private bool m_testSuiteTimedOut = false;

        /// <summary>
        /// did the emulator crash?
        /// </summary>
        private bool m_deviceCrashed = false;

        /// <summary>
        /// number of tests in run
        /// </summary>
        private int m_totalTestCases = 0;

        /// <summary>
        /// # pass in a run
        /// </summary>
        private int m_passCount = 0;

        /// <summary>
        /// # fail in a run
        /// </summary>
        private int m_failCount = 0;

        /// <summary>
        /// # of skip in a run
        /// </summary>
        private int m_skipCount = 0;

        /// <summary>
        /// # of known failures in a run
        /// </summary>
        private int m_kfCount = 0;

        /// <summary>
        /// ArrayList of string information regarding the specific
        /// test method's profiling information
        /// </summary>
        private ArrayList m_testMethodProfInfo;

        /// <summary>
        /// Gets or sets the name of the test suite.
        /// </summary>
        /// <value>The name of the test suite.</value>
        internal String Name
        {
            // Filled from the ToString form of the runner's Name property, and null until
            // assigned.
            get { return m_testSuiteName; }
            set { m_testSuiteName = value; }
        }

        /// <summary>
        /// Gets or sets the owner of the test suite
        /// </summary>
        /// <value>The owner of the test suite</value>
        internal String Owner
        {
            // GetTestSuiteList never assigns this, so suites built there report null.
            get { return m_testSuiteOwner; }
            set { m_testSuiteOwner = value; }
        }

        /// <summary>
        /// Gets or sets the path where the test suite is located.
        /// </summary>
        /// <value>The location of the test suite</value>
        internal String Location
        {
            // Copied as text from the runner's Location property.
            get { return m_testSuiteLocation; }
            set { m_testSuiteLocation = value; }
        }

        /// <summary>
        /// Gets or sets the exe location.
        /// </summary>
        /// <value>The exe location.</value>
        internal String ExeLocation
        {
            // Copied as text from the runner's ExeLocation property.
            get { return m_testSuiteExeLocation; }
            set { m_testSuiteExeLocation = value; }
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        internal String Result
        {
            // Holds the runner's Result value as text, through ToString, rather than as the
            // runner's own type.
            get { return m_testSuiteResult; }
            set { m_testSuiteResult = value; }
        }

        /// <summary>
        /// Gets or sets the log file.
        /// </summary>
        /// <value>The log file.</value>
        internal String LogFile
        {
            // Path string copied from the runner's LogFile property.
            get { return m_testSuiteLogFile; }
            set { m_testSuiteLogFile = value; }
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        internal DateTime StartTime
        {
            // 1900-01-01 stands for "no start time received", so compare against it before using
            // the value in a duration.
            get { return m_testSuiteStartTime; }
            set { m_testSuiteStartTime = value; }
        }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        internal DateTime EndTime
        {
            // Defaults to the time the object was created. If neither time is set, EndTime minus
            // StartTime spans from 1900 to that moment.
            get { return m_testSuiteEndTime; }
            set { m_testSuiteEndTime = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="TimedOut"/> is true.
        /// </summary>
        /// <value><c>true</c> if true; otherwise, <c>false</c>.</value>
        internal bool TimedOut
        {
            // Copied from the runner's TimedOut flag, and false unless set.
            get { return m_testSuiteTimedOut; }
            set { m_testSuiteTimedOut = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="EmulatorCrashed"/> is crashed.
        /// </summary>
        /// <value><c>true</c> if crashed; otherwise, <c>false</c>.</value>
        internal bool EmulatorCrashed
        {
            // Stored in m_deviceCrashed and filled from the runner's EmulatorCrashed property.
            get { return m_deviceCrashed; }
            set { m_deviceCrashed = value; }
        }

        /// <summary>
        /// Gets or sets the total test cases.
        /// </summary>
        /// <value>The total test cases.</value>
        internal int TotalTestCases
        {
            // Taken from the runner's per-suite total. It is not checked against the pass, fail,
            // skip and known-failure counts.
            get { return m_totalTestCases; }
            set { m_totalTestCases = value; }
        }

        /// <summary>
        /// Gets or sets the pass count.
        /// </summary>
        /// <value>The pass count.</value>
        internal int PassCount
        {
            // Filled from the runner's TestMethodPassCount.
            get { return m_passCount; }
            set { m_passCount = value; }
        }

        /// <summary>
        /// Gets or sets the fail count.
        /// </summary>
        /// <value>The fail count.</value>
        internal int FailCount
        {
            // Filled from the runner's TestMethodFailCount.
            get { return m_failCount; }
            set { m_failCount = value; }
        }

        /// <summary>
        /// Gets or sets the skip count.
        /// </summary>
        /// <value>The skip count.</value>
        internal int SkipCount
        {
            // Filled from the runner's TestMethodSkipCount.
            get { return m_skipCount; }
            set { m_skipCount = value; }
        }

        /// <summary>
        /// Gets or sets the known failure count.
        /// </summary>
        /// <value>The known failure count.</value>
        internal int KnownFailureCount
        {
            // Filled from the runner's TestMethodKnownFailureCount.
            get { return m_kfCount; }
            set { m_kfCount = value; }
        }

        /// <summary>
        /// Gets or sets the test method profiler info.
        /// </summary>
        /// <value>The test method profiler info.</value>
        internal ArrayList TestMethodProfilerInfo
        {
            // GetTestSuiteList stores ProfilerTestMethod objects here, or null when the runner
            // gave no TestMethods list.
            get { return m_testMethodProfInfo; }
            set { m_testMethodProfInfo = value; }
        }
    }
}
