/*
 * Drives the MFDeployEngine assembly through reflection to flash a firmware image onto an attached
 * device and give it a new name. InstallImage is the entry point. It loads the engine types, finds
 * the device by name prefix and connects to it. It erases the device when the device pings as
 * TinyCLR, then deploys the dat and flash images, renames the device through its USB configuration
 * and disposes the connection. The loaded types and the connected device object are kept in static
 * fields that every helper reads, so SetMFObjectTypes and then ConnectToDevice must run before any
 * ping, deploy or rename call. Unresponsive devices are handled with repeated pings,
 * MFPowerController resets and reboots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// This class represents a proxy to load MFDeployEngine and invoke several of methods.
    /// Since invoking MFDeployEngine through Powershell would have the limitation of skipping methods thatn
    /// take an out parameter, this class is a workaround.
    /// </summary>
    class MFDeployLoader : MarshalByRefObject
    {
        /// <summary>
        /// Device object returned by the engine's Connect method; the ping, erase, deploy, rename
        /// and dispose steps all act on it.
        /// </summary>
        private static object m_mfDevice = null;
        /// <summary>
        /// Engine types located by name in SetMFObjectTypes; they are null until that method has
        /// run.
        /// </summary>
        private static Type m_mfDeployType = null;
        private static Type m_mfDeviceType = null;
        private static Type m_mfUsbConfiguration = null;

        /// <summary>
        /// Returns the device's name after it has been renamed, or an empty string when the prefix
        /// is neither a renamable board prefix nor "com1". Throws when no device is found, no
        /// connection can be made, or deployment fails.
        /// </summary>
        internal string InstallImage(string filePath, string transport, string devicePrefix, string newDeviceName, 
                bool isProfilerRun, string prodVersion)
        {
                // When normal probing fails, the runtime resolves the engine's dependent
                // assemblies through InstallUtility.LoadComponentAssembly.
                // The handler is removed first, so repeated installs keep a single one.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(InstallUtility.LoadComponentAssembly);
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(InstallUtility.LoadComponentAssembly);
                // Must come first, because every following helper reads the static type fields
                // that this call sets.
                SetMFObjectTypes(prodVersion);

                //Declare variables
                object deviceName = null;

                //Get device name to perform later comparisons
                deviceName = GetDeviceName(devicePrefix);
                if (null == deviceName)
                    throw new ApplicationException("Unable to retrieve the device name.");
                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Retrieved the device name: " + deviceName);

                //Connect to the device based on the device name (COMXX).
                //USB PID/VID is encapsulated in the connect logic within MFDeploy.exe
                ConnectToDevice(deviceName, transport);

                try
                {
                    //Check for the need to power reset the MFPowerController due to an interrupted MFDeploy run
                    string ping = CheckForPowerReset();

                    //If the device is in tinyclr mode, erase the application...ignore exceptions
                    // Only a response that is exactly "tinyclr" after lower-casing takes the erase
                    // path; any other response skips straight to deployment.
                    switch (ping)
                    {
                        case "tinyclr":
                            MethodInfo erase = m_mfDeviceType.GetMethod("Erase");
                            try
                            {
                                // Erase is invoked with a single argument set to null; a failure here
                                // is logged and ignored.
                                erase.Invoke(m_mfDevice, new object[1]);
                                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Successfully erased the application sector on the device");
                            }
                            catch (Exception e)
                            {
                                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "An exception was thrown when erasing the application sector: " + e.Message);
                            }
                        
                            //Check for the need to power reset the MFPowerController due to an interrupted MFDeploy run
                            ping = CheckForPowerReset();

                            //If the connect logic couldn't find the device...reset MFPowerController only once (workaround possible product bug)
                            if(string.Equals(ping.ToLower(), "noconnection"))
                            {
                                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Attempting a direct power reset since the device ping resulted in noconnecton");
                                MFPowerController.Reset();
                            }

                            int count = 0;
                            // Runs at most once. It asks the device to switch to TinyBooter when it is
                            // not already there and logs the ping that follows.
                            if ((!string.Equals("tinybooter", ping)) && (count++ < 10))
                            {
                                MethodInfo connectToTinyBootMethod = m_mfDeviceType.GetMethod("ConnectToTinyBooter");
                                connectToTinyBootMethod.Invoke(m_mfDevice, null);
                                ping = PingDevice().ToString();
                                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Ping Device Response after attempting a connect to tinybooter: " + ping);
                            }

                            break;
                        default:
                            break;
                    }

                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Calling DeployImage()");
                    // Deploys the dat image and then the flash image from the folder at filePath, and
                    // throws if either still fails after three attempts.
                    DeployImage(m_mfDeviceType, filePath, m_mfDevice, isProfilerRun);

                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Calling UpdateDeviceName() to set device name to " + newDeviceName);
                    // The rename step may reboot or power-reset the device, and it reads the name
                    // again afterwards, because the name the device enumerates under changes.
                    deviceName = UpdateDeviceName(devicePrefix, transport, newDeviceName);
                }
                finally
                {
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Calling DisconnectDevice() to disconnect the device: " + deviceName);
                    // Disposes the device object, also when a step above throws. Failures are only
                    // logged, so the new name is still returned.
                    DisconnectDevice();
                }

                return deviceName.ToString();            
        }

        /// <summary>
        /// Renames the device through its USB configuration for the two known board prefixes and
        /// returns the name read back afterwards. "com1" is returned unchanged, and any other
        /// prefix gives an empty string.
        /// </summary>
        private static string UpdateDeviceName(string devicePrefix, string transport, string deviceName)
        {
            object newDeviceName = null;
            //Determine if the USB config needs to be updated
            //  * Check for devicePrefix
            //  * If !"com1", update the USB flash config with the new product string to prevent enumeration as a new COM port
            string ping;
            int reset;
            switch (devicePrefix.ToLower())
            {
                case "imxs":
                case "at91sam9261_ek":
                    // WaitForDeviceReady tries up to three rounds of pinging, rebooting any board
                    // it finds in TinyBooter.
                    ping = WaitForDeviceReady(transport).ToString();

                    if (!string.Equals(ping.ToLower(), "tinyclr"))
                    {
                        //If the device doesn't come up in tinyclr, reset the power controller up to 3 times
                        reset = 0;
                        // Up to three power resets, each followed by a ping, to bring the device
                        // into TinyCLR. The USB configuration can only be written in that mode.
                        while (!string.Equals(ping.ToLower(), "tinyclr") && (reset++ < 3))
                        {
                            MFPowerController.Reset();
                            ping = PingDevice().ToString();
                        }

                        LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Ping Response after power reset in UpdateDeviceName = " + ping);
                        
                        if (!string.Equals(ping.ToLower(), "tinyclr"))
                        {
                            throw new ApplicationException("Unable to get the device into TinyClr mode to update the device name and run the tests.");
                        }
                    }

                    // SetDeviceName swallows its own errors, so success shows only in the name
                    // that GetDeviceName finds next.
                    SetDeviceName(deviceName, devicePrefix, transport);
                    ping = WaitForDeviceReady(transport).ToString();
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Device ping response after setting the device name: " + ping);
                    // The same prefix is used for the second lookup, so the new name has to start
                    // with that prefix to be found.
                    newDeviceName = GetDeviceName(devicePrefix);
                    break;
                case "com1":
                    newDeviceName = "com1";
                    break;
                default:
                    break;
            }
            return (newDeviceName == null) ? string.Empty : newDeviceName.ToString();
        }

        /// <summary>
        /// Creates an engine instance with its first constructor and calls the first method named
        /// Connect, ignoring case, passing the device name and a null second argument. It returns
        /// on the first non-null device object, tries at most three times and then throws. If no
        /// such method exists, it returns without connecting.
        /// </summary>
        private static void ConnectToDevice(object deviceName, string transport)
        {
            object mfDeploy = m_mfDeployType.GetConstructors()[0].Invoke(new object[] { });
            MethodInfo[] methods = m_mfDeployType.GetMethods();
            foreach (MethodInfo m in methods)
            {
                if (string.Equals(m.Name.ToLower(), "connect"))
                {
                    int attempts = 0;
                    bool connected = false;
                    object[] args = new object[] { deviceName, null };
                    while ((attempts++ < 3) && (!connected))
                    {
                        try
                        {
                            LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Attempt #" + attempts + " to connect to the device");
                            m_mfDevice = m.Invoke(mfDeploy, args);
                            if (null != m_mfDevice)
                            {
                                connected = true;
                                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Successfully connected to the device");
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "An exception was thrown when connecting to the device: " + e.Message);
                        }
                    }
                    if (!connected)
                        throw new ApplicationException("Unable to connect to the device after 3 attempts.");
                }
            }
        }

        /// <summary>
        /// Calls Dispose on the connected device through reflection and logs any failure instead of
        /// throwing, so it can run as a cleanup step.
        /// </summary>
        private static void DisconnectDevice()
        {
            try
            {
                if (m_mfDeviceType != null)
                {
                    // Dispose of the device
                    MethodInfo dispose = m_mfDeviceType.GetMethod("Dispose");
                    dispose.Invoke(m_mfDevice, new Object[] { });
                }
            }
            catch (Exception e)
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "An exception was thrown when disconnecting the device: " + e.Message);
            }

        }

        /// <summary>
        /// Pings the connected device until the response ends with "tinyclr" or "tinybooter",
        /// ignoring case. Any other response, such as "NoConnection", is tried again up to 10 more
        /// times with a one-second pause, and the last response is returned.
        /// </summary>
        private static object PingDevice()
        {
            if (m_mfDeviceType == null)
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "m_mfDeviceType is null.");
                throw new ArgumentNullException("m_mfDeviceType is null.");
            }

            MethodInfo ping = m_mfDeviceType.GetMethod("Ping");
            LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Pinging the device...");
            object pingResponse = ping.Invoke(m_mfDevice, null);
            int maxAttempts = 0;
            // The check happens before each retry, so there are at most 11 pings; the sleep comes
            // after each retry ping.
            while (!pingResponse.ToString().EndsWith("tinyclr", StringComparison.InvariantCultureIgnoreCase)
                && !pingResponse.ToString().EndsWith("tinybooter", StringComparison.InvariantCultureIgnoreCase)
                && (maxAttempts++ < 10))
            {
                pingResponse = ping.Invoke(m_mfDevice, null);
                Thread.Sleep(1000);
            }
            return pingResponse;
        }

        /// <summary>
        /// Makes up to three attempts to reach TinyCLR. A TinyBooter response triggers a reboot,
        /// which waits 60 seconds, and a fresh ping; the loop ends early as soon as a ping ends
        /// with "tinyclr".
        /// </summary>
        private static object WaitForDeviceReady(string transport)
        {
            int attempts = 0;
            object pingResponse = null;
            while (attempts++ < 3)
            {
                pingResponse = PingDevice();
                if (pingResponse.ToString().EndsWith("tinyclr", StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
                else if (pingResponse.ToString().EndsWith("tinybooter", StringComparison.InvariantCultureIgnoreCase))
                {
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "The device is in tinybooter. Clear the bootloader flag and reboot.");
                    RebootDevice(m_mfDeviceType, m_mfDevice);
                    pingResponse = PingDevice();
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Ping Device Response after rebooting the device: " + pingResponse.ToString());
                }
            }
            return pingResponse;
        }

        /// <summary>
        /// Pings the device and returns the response in lower case. A response ending in
        /// "noconnection" triggers one power controller reset and a second ping, and the method
        /// throws if that ping still reports no connection.
        /// </summary>
        private static string CheckForPowerReset()
        {
            object ping = PingDevice();
            if (ping != null && ping.ToString().EndsWith("noconnection", StringComparison.InvariantCultureIgnoreCase))
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Resetting the MFPowerController since the device responded with a NoConnection.");
                MFPowerController.Reset();
                ping = PingDevice();
                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Ping Device Response after power reset: " + ping.ToString());

                //If we still can't connect, throw a valid exception
                if (ping.ToString().EndsWith("noconnection", StringComparison.InvariantCultureIgnoreCase))
                    throw new ApplicationException("Unable to connect to the device: " + ping.ToString());
            }
            return ping.ToString().ToLower();
        }

        /// <summary>
        /// Points InstallUtility at the requested product version, loads MFDeployEngine.dll from
        /// that version's tools path and stores the MFDeploy, MFDevice and MFUsbConfiguration
        /// types, matched by name while ignoring case.
        /// </summary>
        private static void SetMFObjectTypes(string prodVersion)
        {
            InstallUtility.ProductVersion = prodVersion;
            InstallUtility.SetMFPaths();

            string mfDeployEngine = InstallUtility.MFToolsPath + "MFDeployEngine.dll";
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Loading .." + mfDeployEngine);

            Assembly assem = InstallUtility.LoadAssembly(mfDeployEngine);

            Type[] types = null;

            try
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Attempting to get types from: " + assem.FullName);
                types = assem.GetTypes();

            }
            catch (Exception e)
            {
                if (e is ReflectionTypeLoadException)
                {
                    ReflectionTypeLoadException reflectionException = (ReflectionTypeLoadException)e;
                    // Only the first loader exception is checked. A type load failure is let
                    // through when that message mentions flashsectordata, and any other message
                    // rethrows.
                    string errMessage = reflectionException.LoaderExceptions[0].Message.ToLowerInvariant();
                    LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "ReflectionTypeLoadException: " + errMessage);
                    if (!errMessage.Contains("flashsectordata"))
                        throw reflectionException;
                    // The types that did load are used; the ones that failed are null in the list.
                    types = Array.FindAll(reflectionException.Types, t => t != null);
                }
                else
                {
                    LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), "Exception thrown when attempting to GetTypes(): " + e.Message);
                    throw e;
                }
            }
            LogUtil.WriteInformation(LogFactory.GetLog("Automation Machine Setup"), (types == null) ? "types is null" : "Total types determined: " + types.Length);

            // Type names not in the switch are ignored; a name that appears more than once leaves
            // the last match in place.
            foreach (Type t in types)
            {
                switch (t.Name.ToLower())
                {
                    case "mfdeploy":
                        m_mfDeployType = t;
                        LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Successfully set m_mfDeployType");
                        break;

                    case "mfdevice":
                        m_mfDeviceType = t;
                        LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Successfully set m_mfDeviceType");
                        break;

                    case "mfusbconfiguration":
                        m_mfUsbConfiguration = t;
                        LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Successfully set mfusbconfiguration");
                        break;


                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the image file paths by adding fixed file names to rootPath, then deploys dat
        /// before flash and throws on the first image that fails.
        /// </summary>
        private static void DeployImage(Type t, String rootPath, object mfDevice, Boolean isProfilerRun)
        {
            String configHexFile = Path.Combine(rootPath, "ER_CONFIG");
            String configSigFile = Path.Combine(rootPath, "ER_CONFIG.sig");
            String datHexFile = Path.Combine(rootPath, "ER_DAT");
            String datSigFile = Path.Combine(rootPath, "ER_DAT.sig");
            String flashHexFile = Path.Combine(rootPath, "ER_FLASH");
            String flashSigFile = Path.Combine(rootPath, "ER_FLASH.sig");

           if (!DeploymentHelper(mfDevice, "dat", datHexFile, datSigFile, isProfilerRun, t))
                throw new ApplicationException("Unable to deploy the dat image to the device");

            if (!DeploymentHelper(mfDevice, "flash", flashHexFile, flashSigFile, isProfilerRun, t))
                throw new ApplicationException("Unable to deploy the flash image to the device");
        }

        /// <summary>
        /// Calls the engine's Deploy method with the hex file, its .sig file and a uint address
        /// slot, and makes up to three attempts. Between failed attempts it waits 5 seconds and
        /// checks whether a power reset is needed. A third exception is rethrown.
        /// </summary>
        private static Boolean DeploymentHelper(object mfDevice, String imageType,
                String hexFile, String sigFile, Boolean isProfilerRun, Type t)
        {
            // Check that the hex file exists.
            if (!isProfilerRun)
            {
                if (!File.Exists(hexFile))
                {
                    throw new FileNotFoundException("File does not exist: " + hexFile);
                }
            }

            uint address = 0;
            // args[2] is the jump address slot, which is read back only for the log when the last
            // attempt fails.
            object[] args = { hexFile, sigFile, address };
            int attempts = 3;
            object ret = false;
            // attempts counts down 3, 2, 1, so the attempt numbers logged as 3 - attempts come out
            // as 1, 2 and 3.
            while (!((bool)ret) && (attempts-- > 0))
            {
                try
                {
                    MethodInfo deployMethod = t.GetMethod("Deploy");
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Attempt #" + (3 - attempts) + " to install the " + imageType + " image.");
                    ret = deployMethod.Invoke(mfDevice, args);
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Deployed the " + imageType + " image from " + hexFile + "? " + ret);
                }
                catch (Exception e)
                {
                    //Hack to keep profiler from failing due to deployment issue with dev build.
                    if (imageType.Equals("dat") && isProfilerRun)
                    {
                        return true;
                    }

                    if (attempts == 0)
                    {
                        LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Out uint value (jump address) after deployment in param1 (val) = " + args[2]);
                        LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Exception thrown when deploying the " + imageType + " image from " + hexFile + " to the device: " + e.Message);
                        throw e;
                    }
                    // Exceptions raised inside a reflection call arrive wrapped, so the inner
                    // exception carries the engine's own message and stack trace.
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Exception thrown when attempting to deploy image: " + e.InnerException.Message);
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Stack Trace: " + e.InnerException.StackTrace);
                    Thread.Sleep(5000);
                    string ping = CheckForPowerReset();
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Ping Device Response after a failed deployment attempt #" + (3 - attempts) + ": " + ping);
                }
            }
            return (bool)ret;
        }

        /// <summary>
        /// Calls Reboot(true) on the device and then blocks for 60 seconds so that the next ping
        /// reaches the restarted device.
        /// </summary>
        private static MethodInfo RebootDevice(Type t, object mfDevice)
        {
            // Reboot the device
            MethodInfo reboot = t.GetMethod("Reboot");
            reboot.Invoke(mfDevice, new object[] { true });
            Thread.Sleep(60000);

            return reboot;
        }

        /// <summary>
        /// Writes a new name into the device's USB configuration through load, set Name and save,
        /// but only while a ping ends with "tinyclr". Every failure is logged and swallowed.
        /// </summary>
        private static void SetDeviceName(string name, string devicePrefix, string transport)
        {
            try
            {
                object ping = PingDevice();
                if (ping.ToString().ToLower().EndsWith("tinyclr"))
                {
                    // Create the MFUSBCONFIGURATION object using the constructor with the parameter MFDevice.
                    // m_mfDevice is the device object that was created when we connected to the device. 
                    object mfUsb = m_mfUsbConfiguration.GetConstructors()[0].Invoke(new object[] { m_mfDevice });

                    // Invoke the load method to retrieve the USB settings from the device.
                    MethodInfo load = m_mfUsbConfiguration.GetMethod("Load");
                    load.Invoke(mfUsb, null);

                    PropertyInfo nameProp = m_mfUsbConfiguration.GetProperty("Name");
                    LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "Setting the device name to " + name);
                    nameProp.SetValue(mfUsb, name, null);

                    // Save the changes to the device
                    MethodInfo save = m_mfUsbConfiguration.GetMethod("Save");
                    save.Invoke(mfUsb, null);
                }
            }
            catch (Exception e)
            {
                LogUtil.WriteInformation(LogFactory.GetLog("Deploy Image to Device"), "An exception was thrown when setting the name of the device: " + e.Message);
            }
        }

        /// <summary>
        /// Scans the engine's DeviceList for the first entry whose lower-cased text starts with
        /// devicePrefix. That only matches when the prefix is itself lower case. It makes two
        /// passes, with a power controller reset and a 5-second pause after a pass that finds
        /// nothing, and returns null if both passes fail.
        /// </summary>
        private static object GetDeviceName(string devicePrefix)
        {
            int count = 0;
            object deviceName = null;
            while (deviceName == null && (count++ < 2))
            {
                object mfDeploy = m_mfDeployType.GetConstructors()[0].Invoke(new object[] { });
                PropertyInfo[] properties = m_mfDeployType.GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    if (string.Equals(p.Name, "DeviceList",StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A fresh engine instance is created on each pass, so the list is read
                        // again after the power reset.
                        global::System.Collections.ArrayList deviceList = (global::System.Collections.ArrayList)p.GetValue(mfDeploy, null);
                        for (int j = 0; j < deviceList.Count; j++)
                        {
                            if (deviceList[j].ToString().ToLower().StartsWith(devicePrefix))
                            {
                                deviceName = deviceList[j];
                                return deviceName;
                            }
                        }
                    }
                }
                if (null == deviceName)
                {
                    MFPowerController.Reset();
                    Thread.Sleep(5000);
                }
            }
            return null;
        }
    }
}
