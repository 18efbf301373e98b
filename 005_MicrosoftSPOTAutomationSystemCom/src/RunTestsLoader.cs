/*
 * Loads RunTests.exe from a test-tools folder by reflection, creates its TestSystem object, sets
 * its properties from the build and device arguments, calls its parameterless RunTests method, and
 * copies the counts and per-suite results into this assembly's own types. RunTests must run first,
 * because it fills the static assembly, type and instance fields that UpdateTestRunResults,
 * GetTestSuiteList and GetTestMethodProfilerInfo then read. Every property is matched by name in a
 * switch, so a name the loaded assembly lacks is skipped and its local stays at its default. The
 * static fields are shared within the AppDomain, and each RunTests call overwrites them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using Microsoft.Build.Utilities;

namespace Microsoft.SPOT.Automation.System.Common
{
    internal class RunTestsLoader : MarshalByRefObject
    {
        #region private fields

        // Load an instance of runTests asm
        private static Assembly m_runTestsAsm;

        private static Type m_testSystemType;
        // Create an instance of testSystem type.
        private static Object m_oRunTest;

        /// <summary>
        /// Set by RunTests and read by SetRunTestProperties, so it must be assigned before that
        /// call.
        /// </summary>
        private bool m_isProfilerRun;
        private static string m_pathToRunTest;
        private static string m_testToolsPath;

        /// <summary>
        /// Static and null only until the first RunTests call. Later calls in the same AppDomain
        /// therefore keep the first product version and tools path, whatever prodVersion they pass.
        /// </summary>
        private static string m_toolsPath = null;

        #endregion private fields

        #region private methods

        /// <summary>
        /// The steps run in a fixed order: register the resolver, load the assembly, create
        /// TestSystem, set its properties, invoke RunTests, then read back the results. The
        /// property setters and the result readers both need m_oRunTest from the creation step.
        /// </summary>
        public AutomationRunDetails RunTests(
            string testToolsPath, 
            string sendRunResultsEmailTo, 
            BuildEventArgs listArgs, 
            string transport, 
            string device, 
            string fullDeviceName, 
            bool isProfilerRun, 
            string prodVersion)
        {
            // The resolver is hooked up before LoadAssembly, so any dependency of RunTests.exe
            // that default probing cannot find is handed to InstallUtility.LoadComponentAssembly.
            // It is removed first, so repeated runs keep a single handler.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(InstallUtility.LoadComponentAssembly);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(InstallUtility.LoadComponentAssembly);

            if (null == m_toolsPath)
            {
                InstallUtility.ProductVersion = prodVersion;
                m_toolsPath = InstallUtility.MFToolsPath;       
            }

            // "C:\Tools" becomes "C:\Tools\RunTests.exe".
            m_pathToRunTest = Path.Combine(testToolsPath, "RunTests.exe");
            m_testToolsPath = testToolsPath;

            m_isProfilerRun = isProfilerRun;

            m_runTestsAsm = InstallUtility.LoadAssembly(m_pathToRunTest);

            // Get the TestSystem type. 
            m_testSystemType = m_runTestsAsm.GetType("Microsoft.SPOT.Platform.Test.TestSystem");

            // Create an instance of testSystem type.
            m_oRunTest = Activator.CreateInstance(m_testSystemType);

            PropertyInfo[] testSystemProperties = m_testSystemType.GetProperties();
            // Set the various properties of the testsystem from the arguments passed in.
            SetRunTestProperties(testSystemProperties, sendRunResultsEmailTo, listArgs, transport, device, fullDeviceName);

            string msg = "Starting the execution of the installed tests. ";

            // The email address is added to the log message only when one was given.
            if (!String.IsNullOrEmpty(sendRunResultsEmailTo))
            {
                msg = string.Format("{0}{1}{2}", msg, "Results email will be sent to ", sendRunResultsEmailTo);
            }

            // Log informational
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), msg);

            // GetMethods returns every public overload. The loop picks the first method named
            // RunTests with no parameters, and the break makes sure it is invoked once. If no such
            // method exists, no tests run, and the results read back are whatever TestSystem
            // holds.
            // Call runTests() from testSystem. 
            foreach (MethodInfo runTestsMethodInfo in m_testSystemType.GetMethods())
            {
                if (runTestsMethodInfo.Name == "RunTests" && runTestsMethodInfo.GetParameters().Length == 0)
                {
                    // Run the tests now
                    m_testSystemType.InvokeMember(runTestsMethodInfo.Name, BindingFlags.InvokeMethod, null, m_oRunTest, new Object[] { });
                    break;
                }
            }

            // Update the various Results table variables
            // by calling the ResultsParser functionality
            return UpdateTestRunResults();
        }

        /// <summary>
        /// Parses the run results and updates the Run system.
        /// </summary>
        /// <returns></returns>
        private AutomationRunDetails UpdateTestRunResults()
        {
            // Taken right after the runner returns, so it stands for the end of the whole run. A
            // count whose property is missing stays 0.
            DateTime endTime = DateTime.Now;
            int totalTestCases = 0;
            int passCount = 0;
            int failCount = 0;
            int skipCount = 0;
            int kfCount = 0;
            string resultsFolder = string.Empty;
            ArrayList testResults = null;

            PropertyInfo[] testSystemProperties = m_testSystemType.GetProperties();
            // Set the properties
            foreach (PropertyInfo prop in testSystemProperties)
            {
                switch (prop.Name)
                {
                    case "TotalTestCases":
                        totalTestCases = (int)prop.GetValue(m_oRunTest, null);
                        break;
                    case "PassCount":
                        passCount = (int)prop.GetValue(m_oRunTest, null);
                        break;
                    case "FailCount":
                        failCount = (int)prop.GetValue(m_oRunTest, null);
                        break;
                    case "SkipCount":
                        skipCount = (int)prop.GetValue(m_oRunTest, null);
                        break;
                    case "KnownFailureCount":
                        kfCount = (int)prop.GetValue(m_oRunTest, null);
                        break;
                    case "ResultsFolder":
                        // The value's ToString is called, so a null ResultsFolder throws
                        // NullReferenceException here.
                        resultsFolder = prop.GetValue(m_oRunTest, null).ToString();
                        break;
                    case "TestResultList":
                        testResults = (ArrayList)prop.GetValue(m_oRunTest, null);
                        break;
                    default:
                        break;
                }
            }

            AutomationRunDetails run = new AutomationRunDetails();
            run.EndTime = endTime;
            run.TotalTestCases = totalTestCases;
            run.PassCount = passCount;
            run.FailCount = failCount;
            run.SkipCount = skipCount;
            run.KnownFailureCount = kfCount;

            // Plain concatenation, so the folder must end with a separator: "D:\Drop\Results\"
            // gives "D:\Drop\Results\results.htm".
            run.ResultPath = string.Format("{0}{1}", resultsFolder, "results.htm");
            run.TestResultList = testResults;
            // GetTestSuiteList reads TestResultList again from the runner itself rather than using
            // testResults.
            run.TestSuiteList = GetTestSuiteList();
            return run;

        }

        /// <summary>
        /// Sets only the TestSystem properties named below. Any other property keeps the runner's
        /// default.
        /// </summary>
        void SetRunTestProperties(PropertyInfo[] properties, string sendRunResultsEmailTo, BuildEventArgs listArgs, string transport, string device, string fullDeviceName)
        {   
            // An empty index array, because every property set here is non-indexed.
            object[] paramArray = new object[0];

            // Set the properties
            foreach (PropertyInfo prop in properties)
            {   
                switch (prop.Name)
                {
                    case "DisplayLog":
                        prop.SetValue(m_oRunTest, false, paramArray);
                        break;
                    case "BuildNumber":
                        // The runner takes the build number as text, so 1234 becomes "1234".
                        prop.SetValue(m_oRunTest, listArgs.BuildNumber.ToString(), paramArray);
                        break;
                    case "Branch":
                        prop.SetValue(m_oRunTest, listArgs.Branch, paramArray);
                        break;
                    case "BuildFlavor":
                        prop.SetValue(m_oRunTest, listArgs.Flavor, paramArray);
                        break;
                    case "ResultsFolder":
                        // Points the runner's output at the drop root. UpdateTestRunResults later
                        // reads ResultsFolder back to build the results.htm path.
                        prop.SetValue(m_oRunTest, listArgs.DropRoot.FullName, paramArray);
                        break;
                    case "Transport":
                        
                        // For the emulator, matched without regard to case (so "Emulator" counts),
                        // Transport is left unset. Otherwise the transport text is parsed into the
                        // runner's own enum type. Enum.Parse here is case-sensitive, so the text
                        // must match a member name exactly, and an unknown name throws
                        // ArgumentException.
                        if (!string.Equals(device, "emulator", StringComparison.InvariantCultureIgnoreCase))
                        {
                            prop.SetValue(m_oRunTest, Enum.Parse(m_testSystemType.GetProperty("Transport").PropertyType, transport), paramArray);
                        }

                        break;
                    case "Device":
                        if (!string.Equals(device, "emulator", StringComparison.InvariantCultureIgnoreCase))
                        {
                            prop.SetValue(m_oRunTest, device, paramArray);
                        }
                        break;
                    case "FullDeviceName":
                        // Passed on only when non-empty, so null and "" both leave the runner's
                        // default.
                        if (!String.IsNullOrEmpty(fullDeviceName))
                        {
                            prop.SetValue(m_oRunTest, fullDeviceName, paramArray);
                        }
                        break;
                    case "IsProfilerRun":
                        // Only a true value is written. False leaves whatever the runner defaults
                        // to.
                        if (m_isProfilerRun)
                        {
                            prop.SetValue(m_oRunTest, true, paramArray);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Extract the TestSuiteList out of the TestSystem's 
        /// TestResultList property
        /// Each index element of the ArrayList contains a type
        /// having one ArrayList property and quite a few string ones
        /// </summary>
        /// <returns></returns>
        ArrayList GetTestSuiteList()
        {
            // These locals are declared outside the loop and are not reset for each item. A result
            // item whose type lacks one of the properties keeps the previous suite's value for it.
            string moduleName = string.Empty;
            string moduleLocation = string.Empty;
            string uResult = string.Empty;
            //### this is our tatget that we deal in
            string uLogLocation = string.Empty;
            string module_ExeLocation = string.Empty;

            DateTime uStartTime;
            DateTime uEndTime;

            // Fallbacks used when no StartTime or EndTime property is found: 1900-01-01 for the
            // start and the time of this call for the end.
            uStartTime = new DateTime(1900, 1, 1);
            uEndTime = DateTime.Now;

            bool uTestTimedOut = false;
            bool emulatorCrashed = false;
            int totalTestCases = 0;
            int pass = 0;
            int fail = 0;
            int skip = 0;
            int kfCount = 0;

            ArrayList ResultsList = null;
            ArrayList TestSuites = new ArrayList();

            // The property list is taken from the runner's BaseTest type and read from each result
            // item. This works for items that are BaseTest or derive from it; other objects throw
            // TargetException on GetValue.
            Type baseTestType = m_runTestsAsm.GetType("Microsoft.SPOT.Platform.Test.BaseTest");
            Object oBaseTest = Activator.CreateInstance(baseTestType);

            //because this is another copy of the same assembly,
            //we get confused. Hence, go the long way, with 
            //_executingAssembly and the that --> find the type
            // The cast fails with InvalidCastException if TestResultList is not an ArrayList, and
            // a null list throws on Count.
            ArrayList resultList = (ArrayList)m_testSystemType.GetProperty("TestResultList").GetValue(m_oRunTest, null);
            
            for (int i = 0; i < resultList.Count; i++)
            {
                Object resultItem = resultList[i];

                PropertyInfo[] baseTestProperties = baseTestType.GetProperties();

                // Set the properties
                foreach (PropertyInfo prop in baseTestProperties)
                {
                    //We are setting the property of the TestSuite here
                    switch (prop.Name)
                    {
                        case "Name":
                            // The string values go through ToString, so a null Name, Location,
                            // ExeLocation, Result or LogFile throws NullReferenceException.
                            moduleName = prop.GetValue(resultItem, null).ToString();
                            break;
                        case "Location":
                            moduleLocation = prop.GetValue(resultItem, null).ToString();
                            break;
                        case "ExeLocation":
                            module_ExeLocation = prop.GetValue(resultItem, null).ToString();
                            break;
                        case "Result":
                            uResult = prop.GetValue(resultItem, null).ToString();
                            break;
                        case "LogFile":
                            // here is our chance to have "target" info, our captured retail dbg stream
                            // from serial port --> temp.txt is found here
                            uLogLocation = prop.GetValue(resultItem, null).ToString();
                            break;
                        case "StartTime":
                            uStartTime = (DateTime)prop.GetValue(resultItem, null);
                            break;
                        case "EndTime":
                            uEndTime = (DateTime)prop.GetValue(resultItem, null);
                            break;
                        case "TimedOut":
                            uTestTimedOut = (bool)prop.GetValue(resultItem, null);
                            break;
                        case "EmulatorCrashed":
                            emulatorCrashed = (bool)prop.GetValue(resultItem, null);
                            break;
                        case "TotalTestCases":
                            totalTestCases = (int)prop.GetValue(resultItem, null);
                            break;
                        case "TestMethodPassCount":
                            pass = (int)prop.GetValue(resultItem, null);
                            break;
                        case "TestMethodFailCount":
                            fail = (int)prop.GetValue(resultItem, null);
                            break;
                        case "TestMethodSkipCount":
                            skip = (int)prop.GetValue(resultItem, null);
                            break;
                        case "TestMethodKnownFailureCount":
                            kfCount = (int)prop.GetValue(resultItem, null);
                            break;
                        case "TestMethods":
                            ResultsList = (ArrayList)prop.GetValue(resultItem, null);
                            break;
                        default:
                            break;
                    }
                }//end of (each_resultItem_in_resultList's) properties

                // Copies the values into this assembly's own TestSuite. Owner is never assigned
                // here and stays null.
                TestSuite module = new TestSuite();

                module.Name = moduleName;
                module.Location = moduleLocation;
                module.ExeLocation = module_ExeLocation;
                module.Result = uResult;
                module.LogFile = uLogLocation;
                module.StartTime = uStartTime;
                module.EndTime = uEndTime;
                module.TimedOut = uTestTimedOut;
                module.EmulatorCrashed = emulatorCrashed;
                module.TotalTestCases = totalTestCases;
                module.PassCount = pass;
                module.FailCount = fail;
                module.SkipCount = skip;
                module.KnownFailureCount = kfCount;
                // The per-method profiler list is built only when a TestMethods list was read.
                // Because ResultsList also carries over between items, a later suite without the
                // property reuses the earlier list.
                module.TestMethodProfilerInfo = (ResultsList == null) ? null : GetTestMethodProfilerInfo(ResultsList);

                TestSuites.Add(module);
            }// end of resultList

            return TestSuites;
        }

        /// <summary>
        /// Extract the TestMethod info from the ArrayList that we are sent
        /// </summary>
        /// <param name="testMethods"></param>
        /// <returns></returns>
        ArrayList GetTestMethodProfilerInfo(ArrayList testMethods)
        {
            // Reads each runner ProfilerTestMethod object by reflection into this assembly's type
            // of the same name, keeping the input order.
            ArrayList list = new ArrayList();
            Type profilerTestMethodType = m_runTestsAsm.GetType("Microsoft.SPOT.Platform.Test.ProfilerTestMethod");

            //These have to be initialized because there are cases where
            //we might not receive information for these properties
            string uTarget = string.Empty;
            int uInclusive = 0;
            int uExclusive = 0;

            for (int i = 0; i < testMethods.Count; i++)
            {
                Object testMethod = testMethods[i];
                PropertyInfo[] props = profilerTestMethodType.GetProperties();

                // Set the properties
                foreach (PropertyInfo prop in props)
                {
                    switch (prop.Name)
                    {
                        case "TestMethod":
                            uTarget = (string)prop.GetValue(testMethod, null);
                            break;
                        case "InclusiveTime":
                            uInclusive = (int)prop.GetValue(testMethod, null);
                            break;
                        case "ExclusiveTime":
                            uExclusive = (int)prop.GetValue(testMethod, null);
                            break;
                        default:
                            break;
                    }
                }

                // A new local object is built for each item, so the returned list holds only this
                // assembly's ProfilerTestMethod instances.
                ProfilerTestMethod pTestMethod = new ProfilerTestMethod();
                pTestMethod.TestMethod = uTarget;
                pTestMethod.InclusiveTime = uInclusive;
                pTestMethod.ExclusiveTime = uExclusive;
                list.Add(pTestMethod);
            }//end of testMethods

            return list;
        }

        #endregion private methods
    }
}
