/*
 * Builds a .NET Remoting proxy to the service controller from the ServiceControllerHost and
 * ServiceControllerPort properties of the loaded MSBuild project, resolving the host to an IPv4
 * address first.
 */
using System;
using System.Net;
using System.Runtime.Remoting;
using System.Net.Sockets;

namespace Microsoft.SPOT.Automation.System.Common
{
    public class IServiceControllerFactory
    {
        public static IServiceController GetServiceController()
        {
            String serviceControllerHost = ProjectLoader.MainProject.GetEvaluatedProperty("ServiceControllerHost");
            IPAddress serviceControllerIp = null;

            if (serviceControllerHost.ToUpper() == Environment.MachineName.ToUpper())
            {
                serviceControllerIp = IPAddress.Loopback;
            }
            else
            {
                // Get the host entries for the service controller
                IPAddress[] serviceControllerHostAddresses = Dns.GetHostAddresses(serviceControllerHost);
                // Each IPv4 match overwrites the previous one, so the last IPv4 address in the DNS
                // list is the one used.
                foreach (IPAddress ipAddress in serviceControllerHostAddresses)
                {
                    // Only use IPV4 addresses
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        serviceControllerIp = ipAddress;
                    }
                }
            }

            WellKnownClientTypeEntry serviceControllerUrl = new 
                WellKnownClientTypeEntry(typeof(IServiceController), 
                String.Format("http://{0}:{1}/ServiceController.soap",
                // Without an IPv4 address the host name itself is used.
                (object)serviceControllerIp ?? serviceControllerHost,
                ProjectLoader.MainProject.GetEvaluatedProperty("ServiceControllerPort")));

            // Activator.GetObject only creates the proxy; the network is reached when a method is
            // called on it, so connection errors surface at the caller.
            IServiceController serviceController = (IServiceController)Activator.GetObject(
                typeof(IServiceController), serviceControllerUrl.ObjectUrl);
            return serviceController;
        }
    }
}
