/*
 * Serializable holder for one run's totals, results page path, raw result list and per-suite list,
 * filled field by field by RunTestsLoader.UpdateTestRunResults. Before anything is assigned, the
 * counts are 0, EndTime is the time of construction, and the path and both lists are null.
 */
using System;
using System.Collections;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Type used by the DropAutomationRunCompletedEvent to pass to the SvcHandler by the 
    /// AutomationRunTask step
    /// </summary>
    [Serializable]
    internal class AutomationRunDetails
    {
        //Fields for storing the data that we received from the output file
        //while parsing in the results.cs class.
        private DateTime m_endTime = DateTime.Now;
        /// <summary>
        /// The counts are stored exactly as given. Nothing checks that pass, fail, skip and
        /// known-failure counts add up to the total.
        /// </summary>
        private int m_totalTestCases = 0;
        private int m_passCount = 0;
        private int m_failCount = 0;
        private int m_skipCount = 0;
        private int m_knownFailureCount = 0;

        private String m_resultsPath;
        /// <summary>
        /// The runner's own result objects, passed along uncopied from its TestResultList property,
        /// so their types come from the loaded RunTests assembly.
        /// </summary>
        private ArrayList m_testResultList;
        /// <summary>
        /// Holds TestSuite objects, one per runner result item, in the runner's order.
        /// </summary>
        private ArrayList m_testSuiteList;

        /// <summary>
        /// End time of the  Run
        /// </summary>
        internal DateTime EndTime
        {
            get { return m_endTime; }
            set { m_endTime = value; }
        }

        /// <summary>
        /// Total number of test cases that were run among all modules
        /// </summary>
        internal int TotalTestCases
        {
            get { return m_totalTestCases; }
            set { m_totalTestCases = value; }
        }

        /// <summary>
        /// Total number of passes observed for all the modules run
        /// </summary>
        internal int PassCount
        {
            get { return m_passCount; }
            set { m_passCount = value; }
        }

        /// <summary>
        /// Total number of failures observed for all the modules run
        /// </summary>
        internal int FailCount
        {
            get { return m_failCount; }
            set { m_failCount = value; }
        }

        /// <summary>
        /// Total number of skips observed for all the modules run
        /// </summary>
        internal int SkipCount
        {
            get { return m_skipCount; }
            set { m_skipCount = value; }
        }

        /// <summary>
        /// Total number of known failures observed for all the modules run
        /// </summary>
        internal int KnownFailureCount
        {
            get { return m_knownFailureCount; }
            set { m_knownFailureCount = value; }
        }

        /// <summary>
        /// A string giving the path where the Results.htm will be
        /// with all of the actual outputs
        /// </summary>
        internal String ResultPath
        {
            // Built as the runner's ResultsFolder followed directly by "results.htm".
            get { return m_resultsPath; }
            set { m_resultsPath = value; }
        }

        internal ArrayList TestResultList
        {
            get { return m_testResultList; }
            set { m_testResultList = value; }
        }

        internal ArrayList TestSuiteList
        {
            get { return m_testSuiteList; }
            set { m_testSuiteList = value; }
        }   
    }
}
