using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DataAccessLibrary;
using HealthCheck;
using QRecordService.Define;
using QSearch_RecordData;
using Xunit;

namespace HealthCheck.Tests
{
    /// <summary>Stand-in device or record server on 127.0.0.1: answers each GET with reply(path and query, Authorization).</summary>
    sealed class Device : IDisposable
    {
        /// <summary>
        /// Serves requests from the background loop below until Dispose closes it.
        /// </summary>
        readonly HttpListener m_Listener = new HttpListener();
        /// <summary>
        /// The port is picked while the field initialises, before the constructor builds the
        /// listener prefix from it.
        /// </summary>
        public readonly int Port = FreePort();

        public Device(Func<string, string, string> reply)
        {
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            // Requests are handled one at a time; when the listener closes, GetContext throws and
            // the loop returns.
            Task.Run(() =>
            {
                while (m_Listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = m_Listener.GetContext(); } catch { return; }
                    string answer = reply(ctx.Request.Url.PathAndQuery, ctx.Request.Headers["Authorization"]);
                    // A null reply means a rejected login: status 401 with an empty body.
                    if (answer == null) ctx.Response.StatusCode = 401;
                    byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port; the probe is stopped so that the
            // port can be reused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static string Auth(string user, string pw)
        {
            // Builds the exact header the replies compare against, so any change in scheme or
            // encoding makes every login fail.
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pw));
        }

        public static string Xml(object value, XmlSerializer serializer)
        {
            // Serialises to a string so the reply lambdas can return XML as plain text.
            var sw = new StringWriter();
            serializer.Serialize(sw, value);
            return sw.ToString();
        }

        public void Dispose() { m_Listener.Close(); }
    }

    /// <summary>
    /// xunit builds a new instance for each test, so the constructor and Dispose surround every
    /// test with fresh rows and listeners.
    /// </summary>
    public class HealthDataTests : IDisposable
    {
        readonly MySQL_DataAccess m_DB = new MySQL_DataAccess();
        readonly Device m_Recorder, m_Server;
        /// <summary>
        /// A port with no listener, so device 9210 never answers.
        /// </summary>
        readonly int m_ClosedPort = Device.FreePort();
        /// <summary>
        /// Captured once, so the server's ranges and the assertions use the same day even across
        /// midnight.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        public HealthDataTests()
        {
            // Any other path with the right login gets an empty body; a wrong login gets null and
            // so a 401.
            m_Recorder = new Device((path, auth) => auth != Device.Auth("op", "pw") ? null
                : path == "/cgi-bin/supervisor/Status.cgi?action=get" ? "0\nOK\nHDD=SIZE=1000GB,FREE=200GB\nCH1=Recording\nCH2=Error\n" : "");
            m_Server = new Device(ServerReply);
            DeleteRows();
            // The /ch0 row with back_id 0 stands for the recorder itself; 9201 and 9202 are its
            // channels on the same port.
            AddDevice(9200, "Recorder 92", m_Recorder.Port, "/ch0", "0");
            AddDevice(9201, "Gate", m_Recorder.Port, "/ch1", "0");
            // back_id "3" is what makes this recorder's state Backup, even though its CH2 reports
            // Error.
            AddDevice(9202, "Hall", m_Recorder.Port, "/ch2", "3");
            AddDevice(9210, "Lone camera", m_ClosedPort, "/ch1", "0");
            // The server is known only through record_remote; its block is named "ip:port".
            m_DB.GetInfoData("insert into record_remote (ip, port) values (@p0, @p1)", "127.0.0.1", m_Server.Port);
        }

        void AddDevice(int id, string name, int port, string ch, string backId)
        {
            m_DB.GetInfoData("insert into privilege_device (device_id, device_name) values (@p0, @p1)", id.ToString(), name);
            m_DB.GetInfoData("insert into avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh, back_id) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                id.ToString(), "127.0.0.1", port, "op", "pw", ch, backId);
        }

        // Record server: devices 11 "Cam A" and 12 "Cam B"; Cam A recorded the whole of yesterday in two
        // overlapping ranges, all but half an hour of 3 days ago, an hour 2 days ago and the start of today.
        static string ServerReply(string path, string auth)
        {
            // Every request to the server requires admin:admin.
            if (auth != Device.Auth("admin", "admin")) return null;
            if (path == "/cgi-bin/supervisor/Status.cgi?action=get")
                return "0\nOK\nHDD=SIZE=2000GB,FREE=1500GB\nHDDStat=Good\nPower=On\nFan=Fail\nCH1=Recording\nCH2=Error\n";
            if (path == "/QRecordService/GetDeviceList")
                return Device.Xml(new List<CQRecordDevice> { new CQRecordDevice { ID = 11, Name = "Cam A" }, new CQRecordDevice { ID = 12, Name = "Cam B" } },
                    new XmlSerializer(typeof(List<CQRecordDevice>), new XmlRootAttribute("RecordDevices")));

            // Any other path, including a search for key 12, gets an empty result, so Cam B has no
            // records.
            var result = new CQSearchRecordResult();
            if (path.StartsWith("/QRecordService/SearchRecordByDay?Key=11&"))
            {
                var data = new CQSearchRecordData { Key = 11 };
                Action<int, double, double> add = (d, begin, end) =>
                {
                    // A range is added only when the request is for that day, so each day's search
                    // returns only its own ranges.
                    if (path.EndsWith("Day=" + Today.AddDays(d).ToString("yyyy-MM-dd")))
                        data.Records.Add(new CQRecordRange { Begin = Today.AddDays(d).AddHours(begin), End = Today.AddDays(d).AddHours(end) });
                };
                add(-1, 12, 24); add(-1, 0, 13);
                add(-3, 0, 12); add(-3, 12.5, 24);
                add(-2, 1, 2);
                add(0, 0, 0.25);
                result.Datas.Add(data);
            }
            return Device.Xml(result, new XmlSerializer(typeof(CQSearchRecordResult)));
        }

        void DeleteRows()
        {
            // Rows are removed by the test ids, and record_remote by this run's server port.
            m_DB.GetInfoData("delete from privilege_device where device_id in (@p0, @p1, @p2, @p3)", "9200", "9201", "9202", "9210");
            m_DB.GetInfoData("delete from avmediaserver where DeviceId in (@p0, @p1, @p2, @p3)", "9200", "9201", "9202", "9210");
            m_DB.GetInfoData("delete from record_remote where port = @p0", m_Server.Port);
        }

        public void Dispose()
        {
            DeleteRows();
            m_Recorder.Dispose();
            m_Server.Dispose();
        }

        [Fact]
        public void ReadBlocks_ShowsRecordersAndRecordServers()
        {
            List<MainBlockData> blocks = new HealthData().ReadBlocks();

            // The /ch0 row is the recorder, logged in with its account; a backup channel outranks an error.
            MainBlockData recorder = blocks.Single(b => !b.IsCMS && b.Id == 9200);
            // Name and disk come from the /ch0 device and its Status.cgi reply.
            Assert.Equal(new object[] { "Recorder 92", "127.0.0.1", "Backup", "SIZE=1000GB,FREE=200GB" },
                new object[] { recorder.Name, recorder.Ip, recorder.Stat, recorder.Hdd });
            // Channel numbers follow /ch1 and /ch2, the names come from privilege_device, and
            // Light is an ARGB hex color.
            Assert.Equal(new[] { "1 Gate Recording #FF00C000", "2 Hall Error #FFDD0000" },
                recorder.ListChannel.Select(c => c.Ch + " " + c.Name + " " + c.Stat + " " + c.Light));

            // A device without a /ch0 row is a block of its own; one that does not answer is Offline.
            MainBlockData lone = blocks.Single(b => !b.IsCMS && b.Id == 9210);
            // The device that does not answer gives an empty Hdd and a gray light.
            Assert.Equal(new object[] { "Offline", "", "1 Lone camera Offline #FF808080" },
                new object[] { lone.Stat, lone.Hdd, lone.ListChannel.Select(c => c.Ch + " " + c.Name + " " + c.Stat + " " + c.Light).Single() });
            // Channel rows of the recorder do not become blocks of their own.
            Assert.DoesNotContain(blocks, b => !b.IsCMS && (b.Id == 9201 || b.Id == 9202));

            // The record server: its channels are its devices; a channel it does not report is Offline.
            MainBlockData server = blocks.Single(b => b.IsCMS && b.Name == "127.0.0.1:" + m_Server.Port);
            Assert.Equal(new object[] { "127.0.0.1", "Error", "SIZE=2000GB,FREE=1500GB", "Good", "On", "Fail" },
                new object[] { server.Ip, server.Stat, server.Hdd, server.HddStat, server.PwrStat, server.FanStat });
            // Channel names come from GetDeviceList in ID order, and their states from CH1 and CH2
            // of the server's status.
            Assert.Equal(new[] { "1 Cam A Recording #FF00C000", "2 Cam B Error #FFDD0000" },
                server.ListChannel.Select(c => c.Ch + " " + c.Name + " " + c.Stat + " " + c.Light));
        }

        [Fact]
        public void ReadRecords_GivesSevenDaysPerChannelWithTheirState()
        {
            HealthData health = new HealthData();
            // The server's block id is what ReadRecords takes.
            int id = health.ReadBlocks().Single(b => b.IsCMS && b.Name == "127.0.0.1:" + m_Server.Port).Id;

            var records = health.ReadRecords(id);

            Assert.Equal(new[] { 1, 2 }, records.Keys);
            // The keys are the last seven dates, oldest first, ending today.
            var days = Enumerable.Range(-6, 7).Select(d => Today.AddDays(d)).ToList();
            Assert.All(records.Values, ch => Assert.Equal(days, ch.Keys));
            // Worked through: days -6 to -4 have no ranges, so Empty; day -3 misses 12:00 to 12:30
            // and day -2 has one hour, so both Partial; day -1 is covered by 0-13 and 12-24, so
            // Total; today is Ongoing.
            Assert.Equal(new[] { RecordStates.Empty, RecordStates.Empty, RecordStates.Empty, RecordStates.Partial, RecordStates.Partial, RecordStates.Total, RecordStates.Ongoing },
                records[1].Values.Select(d => d.State).ToArray());
            Assert.All(records[2].Values, d => Assert.Equal(RecordStates.Empty, d.State));
            // The ranges stay in the order the server sent them (12:00 before 0:00), neither
            // sorted nor merged.
            Assert.Equal(new[] { Today.AddDays(-1).AddHours(12), Today.AddDays(-1) }, records[1][Today.AddDays(-1)].Records.Select(r => r.Begin));
        }
    }
}
