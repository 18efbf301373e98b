/*
 * Serializable description of a task: an assembly name, a type name and the AutomationTaskArgs
 * holding the task's XML parameters.
 */
using System.Data.SqlClient;
using DALREVO.Automation.Management;
using System;
using Microsoft.Win32;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.SPOT.Automation.System.Common
{
    [Serializable]
    public class TaskInfo
    {
        /// <summary>
        /// The fields are public as well as exposed through properties, so callers may set either.
        /// </summary>
        public String m_Assembly;
        //Type of the Task
        public String m_Type;
        public AutomationTaskArgs m_TaskArgs;

        /// <summary>
        /// Constructor.  Sets the TaskParameter
        /// </summary>
        /// <param name="taskParameter">XML specifying the arguments for the task</param>
        public TaskInfo(String taskParameter)
        {
            // Creates fresh args and stores the XML string as given, without parsing it here.
            m_TaskArgs = new AutomationTaskArgs();
            m_TaskArgs.TaskParameters = taskParameter;
        }

        public String Assembly
        {
            get
            {
                return m_Assembly;
            }

            set
            {
                m_Assembly = value;
            }
        }

        public String Type
        {
            get
            {
                return m_Type;
            }

            set
            {
                m_Type = value;
            }
        }

        /// <summary>
        /// Replacing TaskArgs drops the args built by the constructor along with their
        /// TaskParameters.
        /// </summary>
        public Microsoft.SPOT.Automation.System.Common.AutomationTaskArgs TaskArgs
        {
            get
            {
                return m_TaskArgs;
            }

            set
            {
                m_TaskArgs = value;
            }
        }
    }
}
