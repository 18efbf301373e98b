/*
 * Stand-in for msiexec.exe. "/i <package> [/q] [INSTALLDIR=dir] [/lvx log] ..." installs a package:
 * a text file in which each "--- <relative path>" line starts a file and the lines up to the next
 * one are its text; the files are written under INSTALLDIR (else a temporary folder named after the package). A package
 * without files fails with 1603, as a broken package does. Each install is registered under the
 * package's full path in the folder msiexec-products of the temporary folder, with the files it
 * wrote. "/x <package> ..." removes those files (and the folders they leave empty) and the
 * registration; a package that is not installed fails with 1605, as msiexec does. Either writes
 * what it did to the /lvx log and prints it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class MsiExec
{
    public static int Run(string[] args)
    {
        string mode = null, product = null, log = null, installDir = null;
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if ((arg == "/i" || arg == "/x") && i + 1 < args.Length) { mode = arg; product = args[++i]; }
            else if (arg.StartsWith("/l", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length) { log = args[++i]; }
            else if (arg.StartsWith("INSTALLDIR=", StringComparison.OrdinalIgnoreCase)) { installDir = arg.Substring(11); }
        }
        installDir = Path.GetFullPath(installDir ?? Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(product ?? "")));
        string registration = Path.Combine(Path.GetTempPath(), "msiexec-products", Uri.EscapeDataString(Path.GetFullPath(product ?? ".")));
        List<string> record = new List<string>();
        int exitCode = 0;
        if (mode == "/i")
        {
            string file = null;
            List<string> text = new List<string>();
            foreach (string line in File.ReadAllLines(product))
            {
                if (line.StartsWith("--- "))
                {
                    Write(installDir, file, text, record);
                    file = line.Substring(4).Trim();
                    text.Clear();
                }
                else if (file != null)
                {
                    text.Add(line);
                }
            }
            Write(installDir, file, text, record);
            exitCode = record.Count == 0 ? 1603 : 0;
            if (exitCode == 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(registration));
                File.WriteAllLines(registration, new[] { installDir }.Concat(record.Select(line => line.Trim())));
            }
            record.Insert(0, (exitCode == 0 ? "Installed " : "Failed to install ") + product + " into " + installDir);
        }
        else if (mode == "/x" && File.Exists(registration))
        {
            string[] installed = File.ReadAllLines(registration);
            record.Add("Uninstalled " + product + " from " + installed[0]);
            foreach (string path in installed.Skip(1))
            {
                File.Delete(path);
                record.Add("  " + path);
                // Folders the install made are removed once empty, up to the install folder.
                for (string dir = Path.GetDirectoryName(path); dir.Length >= installed[0].TrimEnd('/').Length
                     && Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any(); dir = Path.GetDirectoryName(dir))
                {
                    Directory.Delete(dir);
                }
            }
            File.Delete(registration);
        }
        else if (mode == "/x")
        {
            record.Add("This action is only valid for products that are currently installed: " + product);
            exitCode = 1605;
        }
        else
        {
            record.Add("msiexec: nothing to do");
            exitCode = 1639;
        }
        if (log != null)
        {
            File.WriteAllLines(log, record);
        }
        record.ForEach(Console.WriteLine);
        return exitCode;
    }

    static void Write(string installDir, string file, List<string> text, List<string> record)
    {
        if (file == null)
        {
            return;
        }
        string path = Path.Combine(installDir, file.Replace('\\', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, text);
        record.Add("  " + path);
    }
}
