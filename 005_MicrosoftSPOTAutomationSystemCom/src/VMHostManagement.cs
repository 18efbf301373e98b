/*
 * Resets test virtual machines on the local host through the root\virtualization WMI namespace.
 * Each reset powers the machine off and waits for the off state. It then applies and removes every
 * snapshot-type settings object, takes a new snapshot, starts the machine and waits until it
 * reports running. Every WMI method call goes through InvokeMethod and MonitorJob, which turn
 * synchronous and asynchronous results into a single success flag. The constructor caches the
 * virtual system management service that the snapshot calls use, so it must have run before any
 * reset.
 */
using System;
using System.Management;
using Microsoft.SPOT.Automation;
using System.Threading;
using System.Timers;
using System.Diagnostics;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// Automation task that returns a pair of fixed virtual machines to a fresh snapshot state.
    /// </summary>
    class VMHostManagement : AutomationTask
    {
        #region AutomationTask
        /// <summary>
        /// Resets the machines one after the other and returns false when either reset failed;
        /// ResetVM logs its own failures instead of throwing.
        /// </summary>
        public bool Execute(AutomationTaskArgs taskArgs)
        {
            // The second reset starts only after this one has finished or failed, since ResetVM
            // blocks while it polls state and jobs.
            bool reset = ResetVM("MFWBVT07");
            reset &= ResetVM("MFWBVT08");
            // Waits a further 30 seconds after the last start request before the task reports
            // completion.
            Thread.Sleep(30000);
            return reset;
        }
        #endregion

        #region Internal Classes
        /// <summary>
        /// Name and value pair that InvokeMethod copies into a WMI method's input parameters.
        /// </summary>
        internal class KVP
        {
            public readonly string Key;
            public readonly object Value;

            public KVP(string key, object value)
            {
                this.Key = key;
                this.Value = value;
            }
        }
        #endregion

        #region VM Apis
        /// <summary>
        /// Reset a VM given a subnet name and vm name.  Have to have VM's setup in a specific way.
        /// </summary>
        /// <param name="server">Display name of the virtual machine to reset.</param>
        private bool ResetVM(string server)
        {
            // Any exception below, including a failed lookup in GetWMIObjectQuery, ends this reset
            // with false and is logged, so Execute goes on to the next machine.
            try
            {
                // Get virtual machine
                ManagementObject vm = GetWMIObjectQuery(string.Format("Select * from msvm_computersystem where elementname='{0}'", server));

                // Shutdown virtual machine forced
                InvokeMethod(vm, "RequestStateChange", new KVP("RequestedState", (ushort)3));
                // Blocks until the machine reports EnabledState 3 (off), because a snapshot cannot
                // be applied while it runs.
                MonitorVM(server, 3);

                // Apply the previous snapshot and then remove it
                ManagementObjectCollection vms = vm.GetRelated("Msvm_VirtualSystemSettingData");
                // The machine's settings objects include its current configuration and any
                // snapshots; only those with SettingType 5 are treated as snapshots.
                if (vms.Count > 0)
                {
                    foreach (ManagementObject prevSnap in vms)
                    {
                        if (((ushort)prevSnap.GetPropertyValue("SettingType")) == 5)
                        {
                            // Applying before removing rolls the machine back to the snapshot's
                            // contents; the removal then clears it so that only the new snapshot
                            // created below remains.
                            InvokeMethod(moVirtSysMgtServ, "ApplyVirtualSystemSnapshot", new KVP("ComputerSystem", vm), new KVP("SnapshotSettingData", prevSnap));
                            InvokeMethod(moVirtSysMgtServ, "RemoveVirtualSystemSnapshot", new KVP("SnapshotSettingData", prevSnap));
                        }
                    }
                }
                // Create a snapshot
                if(!InvokeMethod(moVirtSysMgtServ, "CreateVirtualSystemSnapshot", new KVP("SourceSystem", vm)))
                    return false;

                // Start the VM
                LogUtil.WriteInformation(LogFactory.GetLog("VMHostManagement"), string.Format("Starting {0}...", server));
                if (!InvokeMethod(vm, "RequestStateChange", new KVP("RequestedState", (ushort)2)))
                {
                    // The VM doesn't always start the first time.  Even though we wait for it to turn off first,
                    // it sometimes reports that it is still shutting down...
                    Thread.Sleep(30000);
                    // A single retry; its result is not checked, and MonitorVM below keeps
                    // re-requesting the state while it waits.
                    InvokeMethod(vm, "RequestStateChange", new KVP("RequestedState", (ushort)2));
                }
                // Waits for EnabledState 2 (running) so that Execute does not return before the
                // machine is up.
                MonitorVM(server, 2);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.WriteError(LogFactory.GetLog("VMHostManagement"), "Unexpected Error in ResetVM", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the input parameter object for the named method, fills in each key and value,
        /// invokes the method and reports through MonitorJob whether it finally succeeded.
        /// </summary>
        private bool InvokeMethod(ManagementObject mo, string method, params KVP[] kvps)
        {
            ManagementBaseObject inParams = mo.GetMethodParameters(method);
            foreach (KVP kvp in kvps)
                inParams[kvp.Key] = kvp.Value;
            return MonitorJob(mo.InvokeMethod(method, inParams, null), method);
        }

        /// <summary>
        /// Turns a WMI method result into success or failure. ReturnValue 0 means it finished at
        /// once, 4096 means a job was started and must be polled, and any other code counts as
        /// failure.
        /// </summary>
        private bool MonitorJob(ManagementBaseObject result, string method)
        {
            bool completedSuccessful = true;
            switch ((uint)result["ReturnValue"])
            {
                case 0:
                    // Job completed successfully
                    LogUtil.WriteInformation(LogFactory.GetLog("VMHostManagement"), method + " method completed successful");
                    break;
                case 4096:
                    // Asynchronous Job
                    ManagementObject job = new ManagementObject((string)result["Job"]);
                    // Polls once a second while the job is starting or running and prints a
                    // progress dot for each poll.
                    while (((ushort)job["JobState"] == (ushort)JobState.Starting || (ushort)job["JobState"] == (ushort)JobState.Running))
                    {
                        Thread.Sleep(1000);
                        Console.Write(".");
                        // The job object is rebuilt from its path on each pass so that JobState is
                        // read fresh instead of from the first snapshot.
                        job = new ManagementObject((string)result["Job"]);
                    }
                    Console.WriteLine();
                    // Only the Completed state counts as success; any other final state logs the
                    // job's error code and description and returns false.
                    if ((ushort)job["JobState"] == (ushort)JobState.Completed)
                        LogUtil.WriteInformation(LogFactory.GetLog("VMHostManagement"), method + " Job succeeded");
                    else
                    {
                        LogUtil.WriteWarning(LogFactory.GetLog("VMHostManagement"), string.Format("Method: {0} failed\nErrorCode: {1}\nError Description: {2}",
                            method, job["ErrorCode"], job["ErrorDescription"]));
                        completedSuccessful = false;
                    }
                    break;
                default:
                    LogUtil.WriteWarning(LogFactory.GetLog("VMHostManagement"), string.Format("{0} method had a bad Job result: {1}", method, result["ReturnValue"]));
                    completedSuccessful = false;
                    break;
            }
            return completedSuccessful;
        }

        /// <summary>
        /// Polls the named machine once a second until its EnabledState equals the requested value.
        /// It never throws on a timeout; it only logs and returns.
        /// </summary>
        private void MonitorVM(string server, ushort state)
        {
            ManagementObject vm = GetWMIObjectQuery(string.Format("Select * from msvm_computersystem where elementname='{0}'", server));
            int timeOut = 0;
            while (vm != null && (ushort)vm.GetPropertyValue("EnabledState") != state)
            {
                timeOut++;
                Thread.Sleep(1000);
                // Re-queries by name on each pass, so the loop sees current property values rather
                // than the object fetched before the loop.
                vm = GetWMIObjectQuery(string.Format("Select * from msvm_computersystem where elementname='{0}'", server));
                // Every 60 polls (60, 120, 180…) the state change is requested again, in case the
                // first request was dropped.
                if (timeOut % 60 == 0)
                {
                    LogUtil.WriteWarning(LogFactory.GetLog("VMHostManagement"), string.Format("{0} did not change state after {1} seconds.  Requesting State change again.", server, timeOut));
                    InvokeMethod(vm, "RequestStateChange", new KVP("RequestedState", state));
                }
                // Gives up once the poll count goes past 500, after roughly 500 seconds, logs an
                // error and returns to the caller as if the state had been reached.
                if (timeOut > 500)
                {
                    LogUtil.WriteError(LogFactory.GetLog("VMHostManagement"), string.Format("{0} did not change state after 5 minutes.  Aborting...", server), new Exception("Timed out waiting for state change"));
                    return;
                }
            }
            return;
        }

        private ManagementObject GetWMIObjectQuery(string query)
        {
            return GetWMIObjectQuery(query, "localhost");
        }
        /// <summary>
        /// Runs a WQL query against the root\virtualization namespace of the given computer and
        /// returns the single match.
        /// </summary>
        private ManagementObject GetWMIObjectQuery(string query, string computername)
        {
            ManagementObject mo = null;
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(string.Format(@"\\{0}\root\virtualization", computername), query);
            ManagementObjectCollection moCollection = moSearcher.Get();
            // Only a result set with exactly one object is accepted; zero or several matches leave
            // mo null and lead to the exception below.
            if (moCollection.Count == 1)
                foreach (ManagementObject mo_temporary in moCollection)
                    mo = mo_temporary;
            moCollection.Dispose();
            moSearcher.Dispose();

            if (mo == null)
                throw new Exception(string.Format("Query string found no management object - Query: {0}", query));

            return mo;
        }
        #endregion

        #region private memebers
        /// <summary>
        /// Cached virtual system management service that the snapshot apply, remove and create
        /// calls run on; it is set only in the constructor.
        /// </summary>
        ManagementObject moVirtSysMgtServ;
        EventLog _log;
        #endregion

        #region Constructor
        public VMHostManagement()
            : base()
        {
            _log = LogFactory.GetLog("VMHostManagement");
            ManagementClass mcVirtSysMgtServ = new ManagementClass(@"\\localhost\root\virtualization:Msvm_VirtualSystemManagementService");
            ManagementObjectCollection moCollVirtSysMgtServs = mcVirtSysMgtServ.GetInstances();
            // Assigned only when exactly one service instance exists; otherwise the field stays
            // null.
            if (moCollVirtSysMgtServs.Count == 1)
                foreach (ManagementObject mo_virtual in moCollVirtSysMgtServs)
                    moVirtSysMgtServ = mo_virtual;
        }
        #endregion
    }
}
