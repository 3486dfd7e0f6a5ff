/*
 * Tests MultiPlayBack's CGI client against a one-request HTTP listener. IsDataForMin asks
 * NetworkBk.cgi about the hour that holds the given time, sends a Basic login and reads the reply
 * as Big5. GetNVRLastRecordTime takes the third line of Time.cgi as the time. A device that cannot
 * be reached, or a reply with no time line, yields Error.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using DeviceCGI = MultiPlayBack.CGI.CGI;

namespace MultiPlayBack.Tests
{
    public class CGITests
    {
        [Fact]
        public void RecordOfAnHourIsAskedWithLoginAndReadAsBig5()
        {
            // The Chinese text can only come back intact if the client decodes the Big5 bytes as
            // Big5.
            using (var device = new StandInDevice("0\nOK\n錄影 1\n"))
            {
                var cgi = new DeviceCGI { IP = "127.0.0.1", Port = device.Port, Channel = 2, Account = "op", Password = "pw" };
                string data;
                Assert.Equal(DeviceCGI.Enum_QueryResult.OK, cgi.IsDataForMin(new DateTime(2024, 5, 6, 13, 45, 10), out data));
                Assert.Equal("0\nOK\n錄影 1\n", data);
                // 13:45:10 becomes start_time "2024 05 06 13 00 00", with minutes and seconds
                // zeroed and the spaces sent as %20.
                Assert.Equal("/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_min&hdd_num=255&channel=2&start_time=2024%2005%2006%2013%2000%2000", device.Url);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("op:pw")), device.Authorization);
            }

            // Nothing listens on a freshly freed port, so the request fails; TimeOut keeps that
            // wait short.
            var closed = new DeviceCGI { IP = "127.0.0.1", Port = StandInDevice.FreePort(), TimeOut = 2000 };
            string none;
            Assert.Equal(DeviceCGI.Enum_QueryResult.Error, closed.IsDataForMin(DateTime.Now, out none));
            // On error the out text is empty and CGIError is set.
            Assert.Equal("", none);
            Assert.NotNull(closed.CGIError);
        }

        [Fact]
        public void LastRecordTimeIsTheThirdLineOfTimeCgi()
        {
            using (var device = new StandInDevice("0\nOK\n2024/05/06 13:45:10\n"))
            {
                var cgi = new DeviceCGI { IP = "127.0.0.1", Port = device.Port };
                DateTime last;
                Assert.Equal(DeviceCGI.Enum_QueryResult.OK, cgi.GetNVRLastRecordTime(out last));
                Assert.Equal(new DateTime(2024, 5, 6, 13, 45, 10), last);
                Assert.Equal("/cgi-bin/supervisor/Time.cgi?action=get", device.Url);
                // Without Account and Password, the login sent is admin:admin.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin")), device.Authorization);
            }

            using (var device = new StandInDevice("0\nOK\n"))
            {
                DateTime last;
                // A reply with only the two status lines has no time line, which gives Error.
                Assert.Equal(DeviceCGI.Enum_QueryResult.Error, new DeviceCGI { IP = "127.0.0.1", Port = device.Port }.GetNVRLastRecordTime(out last));
            }
        }
    }

    /// <summary>
    /// Stand-in for a recorder's CGI on 127.0.0.1: answers one request with a Big5 text and keeps
    /// the URL and login it was asked with.
    /// </summary>
    sealed class StandInDevice : IDisposable
    {
        private HttpListener m_Listener = new HttpListener();
        public int Port { get; private set; }
        public string Url { get; private set; }
        public string Authorization { get; private set; }

        public StandInDevice(string reply)
        {
            // Chosen before the listener starts, so the prefix and Port agree.
            Port = FreePort();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            // Exactly one request is served, so each instance backs a single call.
            Task.Run(() =>
            {
                HttpListenerContext ctx = m_Listener.GetContext();
                // Url and Authorization are set before the response closes, so they are in place
                // by the time the client has its reply.
                Url = ctx.Request.RawUrl;
                Authorization = ctx.Request.Headers["Authorization"];
                // The reply is encoded as Big5 so that the client's decoding is tested.
                byte[] body = Encoding.GetEncoding("Big5").GetBytes(reply);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is released right away.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Closing also ends a GetContext still waiting when no request came.
            m_Listener.Close();
        }
    }
}
