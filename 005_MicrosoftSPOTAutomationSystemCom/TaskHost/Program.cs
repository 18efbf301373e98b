/*
 * Example host: does what the automation service does with a task. It builds a TaskInfo from its
 * arguments, loads the task's type, runs it and prints the result.
 *   TaskHost <assembly> <type> <parameters xml file> [<build number> <branch> <drop> [<flavor> [<requester>]]]
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using Microsoft.SPOT.Automation.Common;
using Microsoft.SPOT.Automation.System.Common;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: TaskHost <assembly> <type> <parameters xml file> [<build number> <branch> <drop> [<flavor> [<requester>]]]");
            return 2;
        }
        // The channel the tasks reach the service controller with, as App.config describes it.
        RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
        TaskInfo info = new TaskInfo(File.ReadAllText(args[2]));
        info.Assembly = args[0];
        info.Type = args[1];
        if (args.Length >= 6)
        {
            MFEventArgs root = new MFEventArgs();
            BuildEventArgs build = new BuildEventArgs();
            build.ParentEventArgs = root;
            build.BuildNumber = Int32.Parse(args[3]);
            build.Branch = args[4];
            build.DropRoot = new DirectoryInfo(args[5]);
            build.Flavor = args.Length > 6 ? args[6] : "Debug";
            build.Log = new FileInfo(Path.Combine(args[5], "build.log"));
            if (args.Length > 7)
            {
                root.EventRequester = build.EventRequester = args[7];
            }
            info.TaskArgs.EventArgs = build;
        }

        Type type = Assembly.Load(info.Assembly).GetType(info.Type, true);
        AutomationTask task = (AutomationTask)Activator.CreateInstance(type);
        bool result = task.Execute(info.TaskArgs);
        Console.WriteLine(info.Type + " returned " + result);
        return result ? 0 : 1;
    }
}
