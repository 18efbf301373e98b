/*
 * Serializable record of one test method's name and its inclusive and exclusive times, filled by
 * RunTestsLoader.GetTestMethodProfilerInfo from the runner's type of the same name.
 */
using System;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    ///This class will hold profiling information for
    ///any given test method.
    ///
    ///This is the same class that is found in the RunTests's
    ///BaseTest.cs. Don't think that these are two separate classes.
    /// </summary>
    [Serializable]
    internal class ProfilerTestMethod
    {
        /// <summary>
        /// These defaults match the values GetTestMethodProfilerInfo uses for the first method when
        /// a property is missing.
        /// </summary>
        string m_testMethod = String.Empty;
        int m_inclusiveTime = 0;
        int m_exclusiveTime = 0;

        /// <summary>
        /// testinstance.testmethod
        /// </summary>
        internal string TestMethod
        {
            get { return m_testMethod; }
            set { m_testMethod = value; }
        }

        /// <summary>
        /// in milliseconds
        /// </summary>
        internal int InclusiveTime
        {
            get { return m_inclusiveTime; }
            set { m_inclusiveTime = value; }
        }

        /// <summary>
        /// in milliseconds
        /// </summary>
        internal int ExclusiveTime
        {
            get { return m_exclusiveTime; }
            set { m_exclusiveTime = value; }
        }
    }
}
