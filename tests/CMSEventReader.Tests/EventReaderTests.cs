using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CMSEventReader;
using Newtonsoft.Json;
using WelviMex.Define;
using Xunit;

namespace CMSEventReader.Tests
{
    /// <summary>Stand-in CMS host: answers POST /events on 127.0.0.1 for admin/admin.</summary>
    sealed class CmsHost : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        public readonly int Port;
        public string Method, Path, Authorization, Body;

        public CmsHost(List<CQEventData> reply)
        {
            // Binding to port 0 lets the system choose a free port, which is noted and freed so
            // that the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            // Only one request is served: this task takes one context, answers it and ends, so a
            // later request gets no answer.
            Task.Run(() =>
            {
                var ctx = m_Listener.GetContext();
                Method = ctx.Request.HttpMethod;
                Path = ctx.Request.Url.AbsolutePath;
                Authorization = ctx.Request.Headers["Authorization"];
                using (var rx = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    Body = rx.ReadToEnd();
                byte[] answer = new byte[0];
                // Any Authorization value other than the one for admin/admin gets 401 with an
                // empty body.
                if (Authorization != "Basic YWRtaW46YWRtaW4=")
                    ctx.Response.StatusCode = 401;
                else
                    answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                // The same JSON content type goes out with the 401 as well.
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            });
        }

        public void Dispose() { m_Listener.Close(); }
    }

    public class EventReaderTests
    {
        /// <summary>
        /// Only the password varies between calls; the port is the host's, and the MAC field
        /// carries two addresses separated by a comma.
        /// </summary>
        static CQRequest Request(int port, string password)
        {
            return new CQRequest
            {
                IP = "127.0.0.1", Port = port.ToString(), Account = "admin", Password = password,
                MAC = "00:11:22:33:44:55,00:11:22:33:44:66",
                BeginTime = new DateTime(2026, 12, 1, 8, 0, 0), EndTime = new DateTime(2026, 12, 2, 8, 0, 0)
            };
        }

        [Fact]
        public void ReadPostsTheRequestAndReturnsTheHostsEvents()
        {
            var sent = new List<CQEventData>
            {
                new CQEventData { device_time = new DateTime(2026, 12, 1, 9, 30, 5), DeviceID = "00:11:22:33:44:55",
                                  event_type = "Motion", event_sub_type = "Start", event_detail = "Zone 1" },
                new CQEventData { device_time = new DateTime(2026, 12, 1, 10, 0, 0), DeviceID = "00:11:22:33:44:66",
                                  event_type = "VideoLoss", event_sub_type = "End", event_detail = "Channel 2" }
            };
            using (var host = new CmsHost(sent))
            {
                List<CQEventData> events = EventReader.Read(Request(host.Port, "admin"));

                Assert.Equal("POST", host.Method);
                Assert.Equal("/events", host.Path);
                // The body is read back as a CQRequest; Channel and Mode, which Request never
                // sets, come back at their defaults.
                CQRequest body = JsonConvert.DeserializeObject<CQRequest>(host.Body);
                Assert.Equal("127.0.0.1", body.IP);
                Assert.Equal(host.Port.ToString(), body.Port);
                Assert.Equal("admin", body.Account);
                Assert.Equal("admin", body.Password);
                Assert.Equal("00:11:22:33:44:55,00:11:22:33:44:66", body.MAC);
                Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0), body.BeginTime);
                Assert.Equal(new DateTime(2026, 12, 2, 8, 0, 0), body.EndTime);
                Assert.Equal(0, body.Channel);
                Assert.Null(body.Mode);

                // The events come back in the order they were sent, with every checked field
                // intact.
                Assert.Equal(2, events.Count);
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(sent[i].device_time, events[i].device_time);
                    Assert.Equal(sent[i].DeviceID, events[i].DeviceID);
                    Assert.Equal(sent[i].event_type, events[i].event_type);
                    Assert.Equal(sent[i].event_sub_type, events[i].event_sub_type);
                    Assert.Equal(sent[i].event_detail, events[i].event_detail);
                }
            }
        }

        [Fact]
        public void ReadThrowsOnRefusedLoginAndOnNoHost()
        {
            // The port is kept outside the using block so that the second call goes to the same
            // address after the host has closed.
            int port;
            using (var host = new CmsHost(new List<CQEventData>()))
            {
                port = host.Port;
                var ex = Assert.Throws<WebException>(() => EventReader.Read(Request(port, "wrong")));
                // The WebException carries the host's response, so its status shows that the
                // refused login gave 401.
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
            }
            // Disposing the host closed its listener, so nothing answers on that port and Read
            // throws a WebException there as well.
            Assert.Throws<WebException>(() => EventReader.Read(Request(port, "admin")));
        }
    }
}
