/*
 * The automation service's shared types that the tasks of this library use: the task interface,
 * the event logs, the result values and the lab's common settings.
 */
global using Microsoft.SPOT.Automation.Common;
using System;
using System.Diagnostics;

namespace Microsoft.SPOT.Automation.Common
{
    /// <summary>
    /// A task that the automation service loads from a TaskInfo and runs.
    /// </summary>
    public interface AutomationTask
    {
        bool Execute(Microsoft.SPOT.Automation.System.Common.AutomationTaskArgs taskArgs);
    }

    public enum Results
    {
        InProgress,
        Pass,
        Fail
    }

    /// <summary>
    /// States of a Hyper-V job (the JobState property of Msvm_ConcreteJob).
    /// </summary>
    public enum JobState : ushort
    {
        Starting = 3,
        Running = 4,
        Completed = 7
    }

    public static class CommonProperties
    {
        public const string FailResultEmail = "build-failures@mail.example";
    }

    public static class LogFactory
    {
        /// <summary>
        /// Returns the Application event log, writing under the given source, which is created
        /// the first time it is used.
        /// </summary>
        public static EventLog GetLog(string source)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }
            return new EventLog("Application", ".", source);
        }
    }

    public static class LogUtil
    {
        public static void WriteInformation(EventLog log, string message)
        {
            log.WriteEntry(message, EventLogEntryType.Information);
        }

        public static void WriteWarning(EventLog log, string message)
        {
            log.WriteEntry(message, EventLogEntryType.Warning);
        }

        public static void WriteError(EventLog log, string message, Exception exception)
        {
            log.WriteEntry(exception == null ? message : message + "\r\n" + exception, EventLogEntryType.Error);
        }
    }
}

namespace DALREVO.Automation.Management
{
}
