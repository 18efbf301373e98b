/*
 * Stand-in for the automation service's controller (not the real one): a .NET Remoting server on
 * this machine that registers IServiceController at ServiceController.soap and prints each event
 * it is sent.
 *   ServiceController <port>
 *   ServiceController update <source folder>   (updates its own files through ServiceUpdate)
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Threading;
using Microsoft.SPOT.Automation.System.Common;

public class ServiceController : MarshalByRefObject, IServiceController
{
    public void OnAutomationEvent(string eventName, MFEventArgs eventArgs)
    {
        BuildEventArgs build = eventArgs as BuildEventArgs;
        Console.WriteLine("{0}: requester {1}, info {2}{3}", eventName, eventArgs.EventRequester, eventArgs.Info,
            build == null ? "" : String.Format(", build {0} {1} {2} {3}: {4}", build.Branch, build.BuildNumber, build.Flavor, build.Description, build.Result));
    }

    static void Main(string[] args)
    {
        if (args[0] == "update")
        {
            try
            {
                ServiceUpdate.Update(args[1]);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return;
        }
        ChannelServices.RegisterChannel(new HttpChannel(Int32.Parse(args[0])), false);
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServiceController), "ServiceController.soap", WellKnownObjectMode.Singleton);
        Console.WriteLine("Service controller listening on port " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }
}

