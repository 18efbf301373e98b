/*
 * Stand-in for the lab's mail server "smtphost": a small SMTP server that writes each message it
 * receives to <folder>/<n>.eml instead of delivering it.
 *   LabTools smtp <port> <folder>
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

static class SmtpPickup
{
    public static int Run(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Any, Int32.Parse(args[0]));
        Directory.CreateDirectory(args[1]);
        listener.Start();
        Console.WriteLine("SMTP pickup on port " + args[0] + " into " + args[1]);
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 smtphost ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    // DATA is accepted without any MAIL or RCPT before it, and every other
                    // command, unknown ones too, gets 250, where an SMTP server answers 503 or 500
                    // to those.
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        StringBuilder message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            message.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        }
                        string path = Path.Combine(args[1], Directory.GetFiles(args[1]).Length + 1 + ".eml");
                        File.WriteAllText(path, message.ToString());
                        Console.WriteLine("Mail written to " + path);
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }
    }
}
