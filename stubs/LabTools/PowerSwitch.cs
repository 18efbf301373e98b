/*
 * Stand-in for the lab's power switch: a TCP service that, sent "RESET", power-cycles the simulated
 * devices of the MFDeployEngine stand-in (one folder each) so that they come up in TinyCLR, and
 * counts the resets in <folder>/resets.log.
 *   LabTools power <port> <devices folder>
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

static class PowerSwitch
{
    public static int Run(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Any, Int32.Parse(args[0]));
        listener.Start();
        Console.WriteLine("Power switch on port " + args[0] + " for the devices in " + args[1]);
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                if (reader.ReadLine() != "RESET")
                {
                    writer.WriteLine("unknown command");
                    continue;
                }
                string[] devices = Directory.GetDirectories(args[1]);
                foreach (string device in devices)
                {
                    File.WriteAllText(Path.Combine(device, "state"), "TinyCLR");
                }
                File.AppendAllText(Path.Combine(args[1], "resets.log"), DateTime.Now.ToString("o") + "\n");
                writer.WriteLine("OK, " + devices.Length + " devices reset");
            }
        }
    }
}
