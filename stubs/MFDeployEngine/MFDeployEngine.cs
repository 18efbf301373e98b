/*
 * Stand-in for the SDK's device deployment engine (not the real one): simulated devices, one folder
 * each under the folder named by the variable MFDeployDevices. A device folder holds "model" (as
 * it enumerates, e.g. imxs or com1), "name" (its USB name), "state" (TinyCLR, TinyBooter or
 * NoConnection) and the images deployed to it. The power switch stand-in (LabTools power) turns
 * every device back on into TinyCLR.
 */
using System;
using System.Collections;
using System.IO;

namespace Microsoft.NetMicroFramework.Tools.MFDeployTool.Engine
{
    public enum PingConnectionType
    {
        NoConnection,
        TinyCLR,
        TinyBooter
    }

    public class MFDeploy
    {
        static string Devices { get { return Environment.GetEnvironmentVariable("MFDeployDevices") ?? "."; } }

        /// <summary>
        /// The devices as they enumerate: the model, then "_" and the USB name when it has one.
        /// </summary>
        public ArrayList DeviceList
        {
            get
            {
                ArrayList list = new ArrayList();
                foreach (string folder in Directory.GetDirectories(Devices))
                {
                    list.Add(new MFDevice(folder).ToString());
                }
                list.Sort();
                return list;
            }
        }

        public MFDevice Connect(string deviceName, object transport)
        {
            foreach (string folder in Directory.GetDirectories(Devices))
            {
                MFDevice device = new MFDevice(folder);
                if (device.ToString() == deviceName)
                {
                    return device;
                }
            }
            return null;
        }
    }

    public class MFDevice : IDisposable
    {
        internal readonly string Folder;

        internal MFDevice(string folder)
        {
            Folder = folder;
        }

        internal string Read(string file)
        {
            string path = Path.Combine(Folder, file);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }

        internal void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(Folder, file), text);
        }

        public PingConnectionType Ping()
        {
            return (PingConnectionType)Enum.Parse(typeof(PingConnectionType), Read("state"), true);
        }

        public bool Erase(object options)
        {
            foreach (string image in Directory.GetFiles(Folder, "ER_*"))
            {
                File.Delete(image);
            }
            return true;
        }

        public bool ConnectToTinyBooter()
        {
            Write("state", PingConnectionType.TinyBooter.ToString());
            return true;
        }

        /// <summary>
        /// Copies a signed image to the device; the flash image starts TinyCLR, at the entry point
        /// read from its first line.
        /// </summary>
        public bool Deploy(string image, string signature, out uint entryPoint)
        {
            entryPoint = 0;
            if (!File.Exists(image) || !File.Exists(signature))
            {
                throw new FileNotFoundException("Image or signature missing: " + image);
            }
            File.Copy(image, Path.Combine(Folder, Path.GetFileName(image)), true);
            if (Path.GetFileName(image) == "ER_FLASH")
            {
                string[] first = File.ReadAllText(image).Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                entryPoint = first.Length > 1 ? Convert.ToUInt32(first[1], 16) : 0;
                Write("state", PingConnectionType.TinyCLR.ToString());
            }
            return true;
        }

        public bool Reboot(bool coldBoot)
        {
            Write("state", PingConnectionType.TinyCLR.ToString());
            return true;
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            string name = Read("name");
            return name.Length == 0 ? Read("model") : Read("model") + "_" + name;
        }
    }

    public class MFUsbConfiguration
    {
        private readonly MFDevice m_Device;

        public MFUsbConfiguration(MFDevice device)
        {
            m_Device = device;
        }

        public string Name { get; set; }

        public void Load()
        {
            Name = m_Device.Read("name");
        }

        public void Save()
        {
            m_Device.Write("name", Name);
        }
    }
}
