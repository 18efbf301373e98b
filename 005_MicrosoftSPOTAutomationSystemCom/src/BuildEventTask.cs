/*
 * Finds the nearest BuildEventArgs by walking up the parent chain from the task's event args, and
 * logs its build fields together with the requester taken from the root event. It returns false
 * only when the args or their event args are missing, and true otherwise, even when no build args
 * were found and nothing is logged.
 */
using System;
using System.Diagnostics;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SPOT.Automation.Common;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Most basic sample task. Does little more than print out the Args of the BuildEvent
    /// </summary>
    class BuildEventTask : AutomationTask
    {
        bool AutomationTask.Execute(AutomationTaskArgs taskArgs)
        {
            if (taskArgs == null || taskArgs.EventArgs == null)
            {
                return false;
            }

            // The root is kept separately because the requester is read from it, not from the
            // build args.
            MFEventArgs rootEventArgs = taskArgs.EventArgs.RootEventArgs;
            MFEventArgs currentEventArgs = taskArgs.EventArgs;

            BuildEventArgs buildEventArgs = null;

            // The search starts with the current args themselves and stops at the first
            // BuildEventArgs found, or at the top of the chain.
            while (currentEventArgs != null && buildEventArgs == null)
            {

                // "as" yields null for any other args type, so the loop moves on to the parent.
                buildEventArgs = currentEventArgs as BuildEventArgs;

                currentEventArgs = currentEventArgs.ParentEventArgs;
            }

            //in the case where we have more than one level of build event args
            Debug.Assert(buildEventArgs != null && rootEventArgs != null && buildEventArgs != rootEventArgs, "EventArg List is Bogus");

            // Debug.Assert is compiled out of release builds, so this check alone decides whether
            // anything is logged.
            if (buildEventArgs != null)
            {
                // The placeholders are out of order on purpose: {11} is the root requester, the
                // last argument, and {4} is the Description, the fifth.
                LogUtil.WriteInformation(LogFactory.GetLog( "Build Event Sample"), string.Format(
                    "Build Event Task Sample received an event.\r\n" +
                    "Requester:    {11}\r\n" +
                    "Description:  {4}\r\n" +
                    "Branch:       {0}\r\n" +
                    "Flavor:       {1}\r\n" +
                    "Drop:         {2}\r\n" +
                    "BuildNumber:  {3}\r\n" +
                    "Command:      {5}\r\n" +
                    "Result:       {6}\r\n" +
                    "Log:          {7}\r\n" +
                    "Start Time:   {8}\r\n" +
                    "End Time:     {9}\r\n" +
                    "Duration:     {10}\r\n",
                    buildEventArgs.Branch, buildEventArgs.Flavor, buildEventArgs.DropRoot, buildEventArgs.BuildNumber, 
                    buildEventArgs.Description, buildEventArgs.Command, buildEventArgs.Result, buildEventArgs.Log, 
                    buildEventArgs.StartTime, buildEventArgs.EndTime, buildEventArgs.Duration, rootEventArgs.EventRequester));

            }

            return true;
        }
    }
}
