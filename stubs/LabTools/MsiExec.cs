/*
 * Stand-in for msiexec.exe. "/i <package> [/q] [INSTALLDIR=dir] [/lvx log] ..." installs a package:
 * a text file in which each "--- <relative path>" line starts a file and the lines up to the next
 * one are its text; the files are written under INSTALLDIR (else a temporary folder named after the package). A package
 * without files fails with 1603, as a broken package does. "/x <product> ..." records the
 * uninstall. Either writes what it did to the /lvx log and prints it.
 */
using System;
using System.Collections.Generic;
using System.IO;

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
        installDir = installDir ?? Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(product ?? ""));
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
            record.Insert(0, (exitCode == 0 ? "Installed " : "Failed to install ") + product + " into " + installDir);
        }
        else if (mode == "/x")
        {
            record.Add("Uninstalled " + product);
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
