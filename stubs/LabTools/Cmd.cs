/*
 * Stand-in for cmd.exe: runs "/c A&call B args [>> file]" (or "A&&B&...") — each command in turn,
 * in one environment. A .cmd or .bat script is read line by line: "set N=V" sets a variable, "echo" prints,
 * "@echo off" and "rem" are skipped, anything else is a command. msbuild.exe is the running
 * framework's build engine. The exit code is the last command's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

static class Cmd
{
    static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

    public static int Run(string line)
    {
        Match m = Regex.Match(line, @"^/c\s+(.*)$", RegexOptions.IgnoreCase);
        if (!m.Success)
        {
            Console.Error.WriteLine("cmd: only /c is supported");
            return 1;
        }
        int exitCode = 0;
        // Splitting on '&' and dropping the empty pieces makes "A&&B" run B whatever A's exit
        // code, unlike cmd.exe, where && runs B only after A succeeds.
        foreach (string command in m.Groups[1].Value.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            exitCode = Execute(command.Trim(), null);
        }
        return exitCode;
    }

    static string Expand(string text)
    {
        return Regex.Replace(text, "%([^%]+)%", v => Variables.ContainsKey(v.Groups[1].Value) ? Variables[v.Groups[1].Value]
            : Environment.GetEnvironmentVariable(v.Groups[1].Value) ?? "");
    }

    static int Execute(string command, TextWriter output)
    {
        command = Expand(Regex.Replace(command, @"^call\s+", "", RegexOptions.IgnoreCase));
        Match redirect = Regex.Match(command, "^(.*?)\\s*>>\\s*\"?([^\"]+)\"?$");
        if (redirect.Success)
        {
            using (StreamWriter log = File.AppendText(redirect.Groups[2].Value))
            {
                return Execute(redirect.Groups[1].Value, log);
            }
        }
        output = output ?? Console.Out;
        string[] words = command.Split(new[] { ' ' }, 2);
        string program = words[0], arguments = words.Length > 1 ? words[1] : "";
        if (program.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase) || program.EndsWith(".bat", StringComparison.OrdinalIgnoreCase))
        {
            // The script gets neither the arguments nor the >> log in this stub, so its echo lines
            // and commands print to the console; cmd.exe passes the arguments as %1 and onward and
            // appends the script's whole output to the file.
            return Script(program);
        }
        if (program.Equals("msbuild.exe", StringComparison.OrdinalIgnoreCase))
        {
            program = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "xbuild.exe");
        }
        ProcessStartInfo start = new ProcessStartInfo(program, arguments);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        foreach (KeyValuePair<string, string> variable in Variables)
        {
            start.EnvironmentVariables[variable.Key] = variable.Value;
        }
        using (Process process = Process.Start(start))
        {
            output.Write(process.StandardOutput.ReadToEnd());
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    static int Script(string path)
    {
        int exitCode = 0;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            Match set = Regex.Match(line, @"^set\s+([^=]+)=(.*)$", RegexOptions.IgnoreCase);
            if (set.Success)
            {
                Variables[set.Groups[1].Value] = Expand(set.Groups[2].Value);
            }
            else if (line.StartsWith("echo ", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine(Expand(line.Substring(5)));
            }
            else if (line.Length > 0 && !line.StartsWith("@echo", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("rem", StringComparison.OrdinalIgnoreCase))
            {
                exitCode = Execute(line, null);
            }
        }
        return exitCode;
    }
}
