// Stand-in for the record service that QRecordCGI asks (see PlayBack/QRecordCGI.cs): an
// HttpListener on 127.0.0.1 that checks Basic auth and answers GetDeviceList and
// SearchRecordByDay from the devices and ranges it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using QRecordService.Define;

namespace PlayBack.Tests
{
    public class RecordServerStandIn : IDisposable
    {
        private HttpListener m_Listener = new HttpListener();
        private Thread m_Thread;

        public List<CQRecordDevice> Devices = new List<CQRecordDevice>();
        /// <summary>
        /// Keyed by the device Key that SearchRecordByDay sends in its query.
        /// </summary>
        public Dictionary<int, List<CQRecordRange>> Records = new Dictionary<int, List<CQRecordRange>>();
        /// <summary>
        /// Each request's Basic header must match this login; after a test changes either part,
        /// requests with the old login get 401.
        /// </summary>
        public string Account = "admin", Password = "admin";
        /// <summary>
        /// Path and query of every request in arrival order, including rejected ones; the serving
        /// thread adds them under lock(Requests).
        /// </summary>
        public List<string> Requests = new List<string>();

        public int Port { get; private set; }

        public RecordServerStandIn()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once so that
            // HttpListener can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", Port));
            m_Listener.Start();
            m_Thread = new Thread(Serve) { IsBackground = true };
            m_Thread.Start();
        }

        private void Serve()
        {
            // GetContext blocks until a request arrives. Close in Dispose makes it throw, which
            // ends the thread.
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch (Exception) { return; }

                var request = context.Request;
                lock (Requests) { Requests.Add(request.Url.PathAndQuery); }
                // Built per request from the current fields, so a login changed after start takes
                // effect.
                string auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Account + ":" + Password));
                object reply = null;
                if (request.Headers["Authorization"] != auth)
                {
                    context.Response.StatusCode = 401;
                }
                else if (request.Url.AbsolutePath == "/QRecordService/GetDeviceList")
                {
                    reply = Devices;
                }
                else if (request.Url.AbsolutePath == "/QRecordService/SearchRecordByDay")
                {
                    int key = int.Parse(request.QueryString["Key"]);
                    DateTime day = DateTime.ParseExact(request.QueryString["Day"], "yyyy-MM-dd", null);
                    var result = new CQSearchRecordResult();
                    // An unknown key gives a result with an empty Datas list, not a 404.
                    if (Records.ContainsKey(key))
                    {
                        var data = new CQSearchRecordData { Key = key };
                        // Keeps ranges that overlap [day, day + 1 day). A range ending exactly at
                        // the day's start is dropped, and one running past midnight is kept.
                        data.Records.AddRange(Records[key].Where(r => r.Begin < day.AddDays(1) && r.End > day));
                        result.Datas.Add(data);
                    }
                    reply = result;
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                if (reply != null)
                {
                    // The device list is written with the root element RecordDevices instead of
                    // XmlSerializer's default ArrayOfCQRecordDevice; other replies use their own
                    // type's root.
                    var serializer = reply is List<CQRecordDevice>
                        ? new XmlSerializer(typeof(List<CQRecordDevice>), new XmlRootAttribute("RecordDevices"))
                        : new XmlSerializer(reply.GetType());
                    var ms = new MemoryStream();
                    // UTF8Encoding(false) writes no byte-order mark, and AutoFlush pushes the XML
                    // into ms before it is copied to the response.
                    serializer.Serialize(new StreamWriter(ms, new UTF8Encoding(false)) { AutoFlush = true }, reply);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                }
                // Closing sends the response, including 401 and 404 replies that have no body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
