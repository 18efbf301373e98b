/*
 * Stand-in for Windows tools the automation tasks start (not the real ones): run as cmd.exe,
 * msiexec.exe or ServiceUpdater.exe, it does that tool's work on this machine; run with "smtp" it is the
 * lab's mail server, with "power" the lab's power switch.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

static class Program
{
    static int Main(string[] args)
    {
        string tool = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
        if (tool == "labtools" && args.Length > 0)
        {
            tool = args[0].ToLowerInvariant();
            args = args.Skip(1).ToArray();
        }
        switch (tool)
        {
            case "cmd": return Cmd.Run(String.Join(" ", args));
            case "msiexec": return MsiExec.Run(args);
            case "serviceupdater": return ServiceUpdater.Run(args);
            case "smtp": return SmtpPickup.Run(args);
            case "power": return PowerSwitch.Run(args);
        }
        Console.Error.WriteLine("Start this program as cmd.exe, msiexec.exe or ServiceUpdater.exe");
        return 1;
    }
}
