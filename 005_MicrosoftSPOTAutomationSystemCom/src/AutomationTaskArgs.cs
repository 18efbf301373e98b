/*
 * What the automation service hands to a task: the event that caused it and the task's XML
 * parameters.
 */
using System;

namespace Microsoft.SPOT.Automation.System.Common
{
    [Serializable]
    public class AutomationTaskArgs
    {
        public MFEventArgs EventArgs { get; set; }

        public String TaskParameters { get; set; }
    }

    /// <summary>
    /// The service controller that tasks notify of their events, reached over .NET Remoting.
    /// </summary>
    public interface IServiceController
    {
        void OnAutomationEvent(String eventName, MFEventArgs eventArgs);
    }
}
