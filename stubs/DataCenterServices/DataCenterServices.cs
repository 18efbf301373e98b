/*
 * STAND-IN: the data-centre SOAP services that DataCenterCoreLib's proxies call (PropertyService,
 * RadioRelayer, KeyServiceClass, DataProviderService) are servers that cannot be had here. This
 * small HttpListener program answers exactly the web methods the proxies call, on any path, from
 * its data file (services.xml), read anew for each request; "{server}" in a value stands for this
 * server's own address. Feed changes sent to the data provider are kept in memory.
 * Start: mono DataCenterServices.exe [port] [data file]
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace DataCenterServices
{
    public class Server
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        readonly HttpListener listener = new HttpListener();
        readonly string dataFile;
        // Feeds as the data provider last received them, by feed name: field name to value.
        readonly Dictionary<string, Dictionary<string, string>> feeds = new Dictionary<string, Dictionary<string, string>>();

        public string BaseUrl { get; private set; }

        public Server(string dataFile, int port)
        {
            this.dataFile = dataFile;
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.xml");
            Server s = new Server(data, port);
            s.Start();
            Console.WriteLine("Data-centre services listening on " + s.BaseUrl + "/ (data: " + data + ")");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext ctx)
        {
            string body;
            try
            {
                XmlDocument req = new XmlDocument();
                req.Load(ctx.Request.InputStream);
                XmlElement call = req.GetElementsByTagName("Body", SoapNs)[0].ChildNodes.OfType<XmlElement>().First();
                XmlDocument data = new XmlDocument();
                data.Load(dataFile);
                body = Answer(call, data.DocumentElement);
                ctx.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement(e.Message) + "</faultstring></soap:Fault>";
                ctx.Response.StatusCode = 500;
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static string SecurityElement(string s)
        {
            return System.Security.SecurityElement.Escape(s);
        }

        static string Arg(XmlElement call, string name)
        {
            XmlElement e = call.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == name);
            return e == null ? null : e.InnerText;
        }

        string Value(string s)
        {
            return s.Replace("{server}", BaseUrl);
        }

        static IEnumerable<XmlElement> Children(XmlNode n, string name)
        {
            return n.ChildNodes.OfType<XmlElement>().Where(e => name == null || e.LocalName == name);
        }

        // Times go out in local time, as a server in the client's zone writes them.
        static string Time(DateTime t)
        {
            return XmlConvert.ToString(t, XmlDateTimeSerializationMode.Local);
        }

        static DateTime Time(string s)
        {
            return XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.Utc);
        }

        string Answer(XmlElement call, XmlElement data)
        {
            string op = call.LocalName, ns = call.NamespaceURI;
            StringBuilder sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                w.WriteStartElement(op + "Response", ns);
                XmlElement station = null;
                if (call["network", ns] != null)
                    station = Children(data, "network").Where(n => n.GetAttribute("name") == Arg(call, "network"))
                        .SelectMany(n => Children(n, "station")).FirstOrDefault(s => s.GetAttribute("callsign") == Arg(call, "station"));
                switch (op)
                {
                    case "GetDataCenterList":
                        List(w, ns, op, Children(data, "datacenter").Select(d => d.GetAttribute("name")));
                        break;
                    case "GetDataCenterProperties":
                        XmlElement dc = Children(data, "datacenter").FirstOrDefault(d => d.GetAttribute("name") == Arg(call, "dataCenter"));
                        if (dc == null) throw new Exception("Unknown data center " + Arg(call, "dataCenter"));
                        w.WriteStartElement(op + "Result", ns);
                        foreach (XmlElement p in Children(dc, null)) w.WriteElementString(p.LocalName, ns, Value(p.InnerText));
                        w.WriteEndElement();
                        break;
                    case "GetNetworkList":
                        List(w, ns, op, Children(data, "network").Select(n => n.GetAttribute("name")));
                        break;
                    case "GetStationList":
                        List(w, ns, op, Stations(data, Arg(call, "network")).Select(s => s.GetAttribute("callsign")));
                        break;
                    case "GetStationInfoList":
                        w.WriteStartElement(op + "Result", ns);
                        foreach (XmlElement s in Stations(data, Arg(call, "network")))
                        {
                            w.WriteStartElement("StationInfo", ns);
                            foreach (string f in new[] { "region", "callsign", "frequency" })
                                w.WriteElementString(f, ns, s.GetAttribute(f));
                            w.WriteElementString("CallSign", ns, s.GetAttribute("callsign"));
                            w.WriteElementString("Region", ns, s.GetAttribute("region"));
                            w.WriteElementString("Frequency", ns, s.GetAttribute("frequency"));
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                        break;
                    case "GetFrameStreamInfo":
                        if (station != null)
                        {
                            // A station without frames has an empty range: frame 0, starting and ending now.
                            List<XmlElement> fs = Children(station, "frame").ToList();
                            string now = Time(DateTime.UtcNow);
                            w.WriteStartElement(op + "Result", ns);
                            w.WriteElementString("frameStreamStartTime", ns, fs.Count == 0 ? now : Time(Time(fs[0].GetAttribute("time"))));
                            w.WriteElementString("frameStreamStartNumber", ns, fs.Count == 0 ? "0" : fs[0].GetAttribute("number"));
                            w.WriteElementString("frameStreamEndTime", ns, fs.Count == 0 ? now : Time(Time(fs[fs.Count - 1].GetAttribute("time"))));
                            w.WriteElementString("frameStreamEndNumber", ns, fs.Count == 0 ? "0" : fs[fs.Count - 1].GetAttribute("number"));
                            w.WriteEndElement();
                        }
                        break;
                    case "GetFrame":
                        uint number = uint.Parse(Arg(call, "frameNumber"));
                        Frame(w, ns, op, station, number, fs2 => number < Number(fs2[0]) ? "TOO_OLD" : number > Number(fs2[fs2.Count - 1]) ? "NOT_READY" : null,
                              fs2 => fs2.FirstOrDefault(f => Number(f) == number));
                        break;
                    case "GetFrameFromDateTime":
                        DateTime t = Time(Arg(call, "frameTime"));
                        // The first frame at or after t; missing frames keep evenly spaced times
                        // between their neighbours, and one of them is reported MISSING.
                        XmlElement before = station == null ? null : Children(station, "frame").LastOrDefault(f => Time(f.GetAttribute("time")) < t);
                        XmlElement after = station == null ? null : Children(station, "frame").FirstOrDefault(f => Time(f.GetAttribute("time")) >= t);
                        uint missing = 0;
                        if (before != null && after != null)
                        {
                            double step = (Time(after.GetAttribute("time")) - Time(before.GetAttribute("time"))).TotalSeconds / (Number(after) - Number(before));
                            uint next = Number(before) + (uint)Math.Ceiling((t - Time(before.GetAttribute("time"))).TotalSeconds / step);
                            if (next < Number(after)) missing = next;
                        }
                        Frame(w, ns, op, station, missing, fs2 => t < Time(fs2[0].GetAttribute("time")) ? "TOO_OLD" : null,
                              fs2 => missing != 0 ? null : fs2.FirstOrDefault(f => Time(f.GetAttribute("time")) >= t));
                        break;
                    case "GetSyncFrame":
                        Frame(w, ns, op, station, 0, fs2 => null, fs2 => fs2[fs2.Count - 1]);
                        break;
                    case "GetServiceKey":
                        XmlElement key = Children(data, "key").FirstOrDefault(k => k.GetAttribute("type") == Arg(call, "type"));
                        if (key == null) throw new Exception("No key of type " + Arg(call, "type"));
                        w.WriteStartElement(op + "Result", ns);
                        w.WriteElementString("SymmetricKey", ns, Convert.ToBase64String(Hex(key.GetAttribute("symmetricKey"))));
                        w.WriteElementString("KeyFingerPrint", ns, Convert.ToBase64String(Hex(key.GetAttribute("fingerprint"))));
                        w.WriteElementString("ExpirationDate", ns, Time(Time(key.GetAttribute("expires"))));
                        w.WriteEndElement();
                        break;
                    case "GetFeedProviderUrl":
                        w.WriteElementString(op + "Result", ns, Value(data["feedProvider"].GetAttribute("url")));
                        break;
                    case "ChangeFeed":
                    case "ChangeFeedUrl":
                    case "ForceCollection":
                        Dictionary<string, string> feed = Feed(data, Arg(call["myFeed", ns], "m_FeedName"));
                        foreach (XmlElement f in Children(call["myFeed", ns], null))
                            if (op == "ChangeFeed" || f.LocalName == "m_Url" || f.LocalName == "m_Href")
                                feed[f.LocalName] = f.InnerText;
                        if (op == "ForceCollection")
                        {
                            string n;
                            feed["collections"] = (int.Parse(feed.TryGetValue("collections", out n) ? n : "0") + 1).ToString();
                            feed["collected"] = Time(DateTime.UtcNow);
                        }
                        break;
                    case "GetFeedFromDataStore":
                        string name = Arg(call["myFeed", ns], "m_FeedName");
                        w.WriteStartElement(op + "Result", ns);
                        w.WriteStartElement("feed", "");
                        w.WriteAttributeString("name", name);
                        foreach (KeyValuePair<string, string> f in Feed(data, name)) w.WriteElementString(f.Key, "", f.Value);
                        w.WriteEndElement();
                        w.WriteEndElement();
                        break;
                    case "GetDataFromDB":
                        XmlElement table = Children(data, "table").FirstOrDefault(x => x.GetAttribute("name") == Arg(call, "command"));
                        if (table == null) throw new Exception("Unknown table " + Arg(call, "command"));
                        string[] columns = Children(call["columnNames", ns], null).Select(c => c.InnerText).ToArray();
                        w.WriteStartElement(op + "Result", ns);
                        w.WriteStartElement("rows", "");
                        foreach (XmlElement row in Children(table, "row"))
                        {
                            w.WriteStartElement("row", "");
                            foreach (string c in columns) w.WriteElementString(c, "", row.GetAttribute(c));
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                        w.WriteEndElement();
                        break;
                    case "dummyMethod":
                        break;
                    default:
                        throw new Exception("Unknown web method " + op);
                }
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        static IEnumerable<XmlElement> Stations(XmlElement data, string network)
        {
            return Children(data, "network").Where(n => n.GetAttribute("name") == network).SelectMany(n => Children(n, "station"));
        }

        static uint Number(XmlElement frame)
        {
            return uint.Parse(frame.GetAttribute("number"));
        }

        static void List(XmlWriter w, string ns, string op, IEnumerable<string> items)
        {
            w.WriteStartElement(op + "Result", ns);
            foreach (string s in items) w.WriteElementString("string", ns, s);
            w.WriteEndElement();
        }

        // Writes a frame result: NO_STATION for an unknown station, NOT_READY when it has no frames
        // yet or none at that point, the status that 'bounds' gives, MISSING for a gap, else GOOD.
        static void Frame(XmlWriter w, string ns, string op, XmlElement station, uint number,
                          Func<List<XmlElement>, string> bounds, Func<List<XmlElement>, XmlElement> pick)
        {
            List<XmlElement> fs = station == null ? null : Children(station, "frame").ToList();
            XmlElement frame = null;
            string status = station == null ? "NO_STATION" : fs.Count == 0 ? "NOT_READY" : bounds(fs);
            if (status == null)
            {
                frame = pick(fs);
                status = frame == null ? (number == 0 ? "NOT_READY" : "MISSING") : "GOOD";
            }
            w.WriteStartElement(op + "Result", ns);
            w.WriteElementString("frameNumber", ns, frame != null ? frame.GetAttribute("number") : number.ToString(CultureInfo.InvariantCulture));
            w.WriteElementString("status", ns, status);
            if (frame != null)
            {
                w.WriteElementString("frameBytes", ns, Convert.ToBase64String(Encoding.UTF8.GetBytes(frame.InnerText)));
                w.WriteElementString("frameTime", ns, Time(Time(frame.GetAttribute("time"))));
            }
            w.WriteEndElement();
        }

        Dictionary<string, string> Feed(XmlElement data, string name)
        {
            lock (feeds)
            {
                Dictionary<string, string> feed;
                if (!feeds.TryGetValue(name, out feed))
                {
                    XmlElement given = Children(data, "feed").FirstOrDefault(f => f.GetAttribute("name") == name);
                    if (given == null) throw new Exception("Unknown feed " + name);
                    feed = Children(given, null).ToDictionary(e => e.LocalName, e => Value(e.InnerText));
                    feeds[name] = feed;
                }
                return feed;
            }
        }

        static byte[] Hex(string s)
        {
            byte[] b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = byte.Parse(s.Substring(2 * i, 2), NumberStyles.HexNumber);
            return b;
        }
    }
}
