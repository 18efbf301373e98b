/*
 * Stand-in for ServiceUpdater.exe: /d:"target" /s:"source" /n:service /e:executable. As the real
 * updater does, it first stops the service that started it (the process that called it, which
 * waits for it), then copies the source folder's files (other than the updater itself) over the
 * target folder's and reports the service that would be restarted.
 */
using System;
using System.Diagnostics;
using System.IO;

static class ServiceUpdater
{
    public static int Run(string[] args)
    {
        string target = null, source = null, service = null;
        foreach (string arg in args)
        {
            string value = arg.Length > 3 ? arg.Substring(3).Trim('"') : "";
            if (arg.StartsWith("/d:")) target = value;
            else if (arg.StartsWith("/s:")) source = value;
            else if (arg.StartsWith("/n:")) service = value;
        }
        if (target == null || source == null || !Directory.Exists(source))
        {
            Console.Error.WriteLine("ServiceUpdater: /d: and an existing /s: folder are needed");
            return 1;
        }
        // The caller is this process's parent: the fourth field of /proc/self/stat, after "pid (name)".
        string stat = File.ReadAllText("/proc/self/stat");
        Process caller = Process.GetProcessById(int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]));
        Console.WriteLine("Stopping " + caller.Id);
        caller.Kill();
        caller.WaitForExit();
        foreach (string file in Directory.GetFiles(source))
        {
            if (!Path.GetFileName(file).StartsWith("ServiceUpdater.", StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                Console.WriteLine("Updated " + Path.GetFileName(file));
            }
        }
        Console.WriteLine("Service to restart: " + service);
        return 0;
    }
}
