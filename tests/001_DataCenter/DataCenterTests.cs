using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Microsoft.SPOT.Test.Server.DataCenterCoreLib;
using Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataProviderService;
using Xunit;

namespace Tests.DataCenter001
{
    // Starts the data-centre services stand-in on a free loopback port, on a copy of its data.
    public class StandIn : IDisposable
    {
        public readonly DataCenterServices.Server Server;
        public readonly string DataFile = Path.Combine(Repo.NewDir(), "services.xml");
        public readonly string Url;

        public StandIn()
        {
            // The tests work on a copy in a new folder, so the polling test can rewrite it without
            // changing the stub's own services.xml.
            File.Copy(Repo.Path2("stubs", "DataCenterServices", "services.xml"), DataFile);
            // Listening on port 0 lets the OS pick a free loopback port, and the listener is
            // stopped before the server starts so the server can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Server = new DataCenterServices.Server(DataFile, port);
            Server.Start();
            // Every test builds its DataCenterItemList from this list-service address.
            Url = Server.BaseUrl + "/SPOTPropertyService/DataCenterProperties.asmx";
        }

        /// <summary>
        /// xUnit calls this once, after the last test in the collection.
        /// </summary>
        public void Dispose() { Server.Stop(); }
    }

    /// <summary>
    /// xUnit creates one StandIn for the whole collection and passes it to the constructor of each
    /// test class marked with this collection name.
    /// </summary>
    [CollectionDefinition("datacenter")]
    public class DataCenterCollection : ICollectionFixture<StandIn> { }

    [Collection("datacenter")]
    public class DataCenterTests
    {
        readonly StandIn standIn;
        public DataCenterTests(StandIn s) { standIn = s; }

        /// <summary>
        /// Builds a fresh item list, so each call asks the list service again, and opens the entry
        /// with that name; the tests open only names that exist.
        /// </summary>
        Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataCenter Open(string name)
        {
            return new Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataCenter(new DataCenterItemList(standIn.Url)[name]);
        }

        [Fact]
        public void ListsDataCentresSortedAndFindsByName()
        {
            var list = new DataCenterItemList(standIn.Url);
            // Entries are expected in sorted order.
            Assert.Equal(new[] { "DEV", "INT" }, list.Items.Select(i => i.Environment).ToArray());
            Assert.Equal("INT", list["INT"].ToString());
            // Names not in the list are expected to give null from the indexer, not an exception.
            Assert.Null(list["CAN"]);
            Assert.Null(list["AAA"]);
        }

        [Fact]
        public void OpensADataCentreFromTheListsService()
        {
            var dc = Open("INT");
            Assert.Equal("INT", dc.Environment);
            Assert.Equal(4711, dc.PassportSite.PassportSiteID);
            Assert.Equal("INT-PASSPORT", dc.PassportSite.PassportEnvironment);
            // Addresses are compared with the server's BaseUrl in front, so the checks hold
            // whichever port the fixture got.
            Assert.Equal(standIn.Server.BaseUrl + "/int/passport/signin", dc.PassportSite.PassportSignInURL);
            Assert.Equal(standIn.Server.BaseUrl + "/int/web/", dc.MSNDirectWeb.URL);
            Assert.Same(dc, dc.MSNDirectWeb.DataCenter);
            Assert.Equal(standIn.Server.BaseUrl + "/int/paparazzi.asmx", dc.PaparazziService.URL);
            Assert.Equal(standIn.Server.BaseUrl + "/int/calendar.asmx", dc.CalendarService.URL);
            Assert.Equal(standIn.Server.BaseUrl + "/int/breakingnews.asmx", dc.BreakingNewsService.URL);
            Assert.Equal(standIn.Server.BaseUrl + "/int/notification.asmx", dc.NotificationService.URL);
            // DEV has no calendar service, and its URL is expected to be null rather than
            // throwing.
            Assert.Null(Open("DEV").CalendarService.URL);
        }

        [Fact]
        public void StationsAreSortedAndIndexed()
        {
            StationList sl = Open("INT").Stations;
            Assert.Equal(3, sl.Length);
            // toArray is expected in call-sign order, and the int indexer follows that order, so
            // sl[0] is KAAA.
            Assert.Equal(new[] { "KAAA", "KMMM", "KWWW" }, sl.toArray().Select(s => s.CallSign).ToArray());
            Assert.Equal("Tacoma", sl[0].Region);
            Assert.Equal(101.5, sl["KWWW"].Frequency);
            // An unknown call sign gives null.
            Assert.Null(sl["KZZZ"]);
            Assert.Equal(StationStatus.ONLINE, sl["KWWW"].Status);
        }

        [Fact]
        public void FrameStreamReadsByNumberAndTime()
        {
            var fs = new FrameStream(Open("INT").Stations["KWWW"]);
            // The stream is expected to hold frames 100 to 103, lasting 40 seconds in all.
            Assert.Equal(100u, fs.StartFrameNumber);
            Assert.Equal(4u, fs.FrameLength);
            Assert.Equal(TimeSpan.FromSeconds(40), fs.TimeLength);
            Assert.Equal("weather 1", System.Text.Encoding.UTF8.GetString(fs.Read()));
            Assert.Equal(FrameStreamStatus.GOOD_FRAME, fs.ReadStatus);
            // The reads go 100, 101, then 102, which is missing: that read reports MISSING_FRAME,
            // and the next one returns frame 103.
            fs.Read();
            fs.Read();
            Assert.Equal(FrameStreamStatus.MISSING_FRAME, fs.ReadStatus);
            Assert.Equal("weather 4", System.Text.Encoding.UTF8.GetString(fs.Read()));
            // Frame 102 is missing; reading goes on after it, not after the last number read.
            fs.Seek(new DateTime(2026, 12, 1, 10, 0, 20, DateTimeKind.Utc).ToLocalTime());
            fs.Read();
            Assert.Equal(FrameStreamStatus.MISSING_FRAME, fs.ReadStatus);
            Assert.Equal("weather 4", System.Text.Encoding.UTF8.GetString(fs.Read()));
            // The UTC instants are turned into local time before Seek; a point five seconds in is
            // expected to give frame 101, "weather 2".
            fs.Seek(new DateTime(2026, 12, 1, 10, 0, 5, DateTimeKind.Utc).ToLocalTime());
            Assert.Equal("weather 2", System.Text.Encoding.UTF8.GetString(fs.Read()));
            // 104 is one past the last frame and is accepted; reading from there ends in
            // END_OF_STREAM.
            fs.Seek(104u);
            fs.Read();
            fs.Read();
            Assert.Equal(FrameStreamStatus.END_OF_STREAM, fs.ReadStatus);
            // Frame numbers below StartFrameNumber and times outside the stream are expected to
            // throw.
            Assert.Throws<Exception>(() => fs.Seek(99u));
            Assert.Throws<Exception>(() => fs.Seek(new DateTime(2026, 1, 1)));

            // A station with no frames: Read returns null and sets END_OF_STREAM.
            var empty = new FrameStream(Open("INT").Stations["KMMM"]);
            Assert.Equal(0u, empty.FrameLength);
            Assert.Null(empty.Read());
            Assert.Equal(FrameStreamStatus.END_OF_STREAM, empty.ReadStatus);
        }

        [Fact]
        public void PollingDeliversFramesAndReportsStatus()
        {
            Station st = Open("INT").Stations["KAAA"];
            // Handlers may run on another thread, so they add to blocking collections that the
            // test waits on with a timeout.
            var frames = new System.Collections.Concurrent.BlockingCollection<string>();
            var statuses = new System.Collections.Concurrent.BlockingCollection<StationStatus>();
            OnFrameEventHandler h1 = f => frames.Add("1:" + System.Text.Encoding.UTF8.GetString(f));
            OnFrameEventHandler2 h2 = (s, f) => frames.Add(s.CallSign + ":" + System.Text.Encoding.UTF8.GetString(f));
            st.OnStatusChanged += (status, s) => statuses.Add(status);
            // OnFrame2 is subscribed first, and the asserts expect its handler's entry before
            // OnFrame's for the same frame.
            st.OnFrame2 += h2;
            st.OnFrame += h1;
            try
            {
                string a, b;
                // Up to 30 seconds for the first poll to bring a frame, then 5 more for the second
                // handler's copy of it.
                Assert.True(frames.TryTake(out a, 30000));
                Assert.True(frames.TryTake(out b, 5000));
                Assert.Equal("KAAA:news 1", a);
                Assert.Equal("1:news 1", b);
                // Every handler removed and one added again at once: the worker goes on.
                st.OnFrame -= h1;
                st.OnFrame2 -= h2;
                st.OnFrame2 += h2;
                // The station leaves the relayer: the next poll finds no station.
                File.WriteAllText(standIn.DataFile, File.ReadAllText(standIn.DataFile).Replace("callsign=\"KAAA\"", "callsign=\"KAAB\""));
                StationStatus got;
                // The renamed station should raise OnStatusChanged with OFFLINE within 30 seconds,
                // and Status should read OFFLINE after that.
                Assert.True(statuses.TryTake(out got, 30000));
                Assert.Equal(StationStatus.OFFLINE, got);
                Assert.Equal(StationStatus.OFFLINE, st.Status);
            }
            finally
            {
                // Handlers are removed and the call sign restored even when an assert fails,
                // because the data file and the server are shared with the other tests.
                st.OnFrame -= h1;
                st.OnFrame2 -= h2;
                File.WriteAllText(standIn.DataFile, File.ReadAllText(standIn.DataFile).Replace("callsign=\"KAAB\"", "callsign=\"KAAA\""));
            }
        }

        [Fact]
        public void ServiceKeysAndTheMissingGrayboxRoot()
        {
            var dc = Open("INT");
            Key current = dc.CurrentServiceKey, next = dc.NextServiceKey;
            Assert.Equal("A1F2B3C4D5E6F70", current.ToSymmetricKeyString());
            Assert.Equal("C0FFEE", current.ToKeyFingerprintString());
            // Compared in UTC, so the check does not depend on the machine's time zone.
            Assert.Equal(new DateTime(2027, 1, 31, 0, 0, 0, DateTimeKind.Utc), current.ExpirationDate.ToUniversalTime());
            Assert.Equal("1122334455667788", next.ToSymmetricKeyString());
            var dev = Open("DEV");
            // DEV lacks the graybox root: the key and the data provider object are both expected
            // to throw, the key with a message containing this text.
            Assert.Contains("Service not support", Assert.Throws<Exception>(() => dev.CurrentServiceKey).Message);
            Assert.Throws<Exception>(() => dev.DataProviderServiceObject);
        }

        [Fact]
        public void DataProviderCallsReachTheGrayboxService()
        {
            DataProviderService svc = Open("INT").DataProviderServiceObject;
            Assert.Equal(standIn.Server.BaseUrl + "/int/graybox/DataProviderService.asmx", svc.Url);
            Assert.Equal(standIn.Server.BaseUrl + "/int/feeds/provider.asmx", svc.GetFeedProviderUrl());
            svc.ChangeFeed(new NewsFeed { m_FeedName = "world", m_Title = "World headlines", m_Text = "All quiet" });
            // ChangeFeedUrl is expected to set only m_Url: the title stays as ChangeFeed left it,
            // not "ignored".
            svc.ChangeFeedUrl(new NewsFeed { m_FeedName = "world", m_Title = "ignored", m_Url = "http://127.0.0.1/world2.rss" });
            svc.ForceCollection(new CBCNewsFeed { m_FeedName = "cbc" });
            // The stored feed comes back as XML whose m_ elements carry the values set above.
            XmlNode world = svc.GetFeedFromDataStore(new NewsFeed { m_FeedName = "world" });
            Assert.Equal("World headlines", world.SelectSingleNode("//m_Title").InnerText);
            Assert.Equal("All quiet", world.SelectSingleNode("//m_Text").InnerText);
            Assert.Equal("http://127.0.0.1/world2.rss", world.SelectSingleNode("//m_Url").InnerText);
            // An unknown feed name is expected to fail as a SOAP fault; ThrowsAny also accepts
            // types derived from SoapException.
            Assert.ThrowsAny<System.Web.Services.Protocols.SoapException>(() => svc.GetFeedFromDataStore(new NewsFeed { m_FeedName = "none" }));
        }
    }
}
