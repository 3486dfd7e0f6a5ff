// Stand-in for a network camera's CGI server: answers on 127.0.0.1 with the "0\nOK\n" + Key=Value
// replies the test sets per request, records each request, and challenges Video.cgi with Basic auth.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QRecordUIDB.Tests
{
    /// <summary>
    /// Answers HTTP on a loopback port from its own background thread until disposed. Tests fill
    /// Replies and Snapshot, then read Requests or Last to see what the client sent.
    /// </summary>
    public class StandInCamera : IDisposable
    {
        public class Request
        {
            public string Method, Url, Body, Authorization;
        }

        readonly HttpListener m_Listener = new HttpListener();
        readonly Thread m_Thread;
        /// <summary>"METHOD /path?query" (any "//" as "/") → Key=Value lines after the status lines.</summary>
        public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
        public readonly List<Request> Requests = new List<Request>();
        public byte[] Snapshot = new byte[0];
        public int Port { get; private set; }

        public StandInCamera()
        {
            // HttpListener needs a fixed port in its prefix, so a TcpListener on port 0 borrows a
            // free one from the system and releases it before the prefix is registered.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            m_Listener.Start();
            m_Thread = new Thread(Serve) { IsBackground = true };
            m_Thread.Start();
        }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                // After Dispose closes the listener, GetContext throws and the serving thread ends
                // here.
                try { ctx = m_Listener.GetContext(); }
                catch (Exception) { return; }
                var req = new Request
                {
                    Method = ctx.Request.HttpMethod,
                    Url = ctx.Request.RawUrl.Replace("//", "/"),
                    Body = new StreamReader(ctx.Request.InputStream).ReadToEnd(),
                    Authorization = ctx.Request.Headers["Authorization"]
                };
                // Each request is recorded before it is answered, 401 and 404 cases included. Last
                // reads the same list under the same lock.
                lock (Requests) Requests.Add(req);

                byte[] body;
                string reply;
                // Video.cgi is handled apart from Replies. Any other request is looked up as
                // "METHOD url" and answered with "0\nOK\n" plus the stored Key=Value text, or with
                // 404 and no body when no key matches.
                if (req.Url == "/cgi-bin/guest/Video.cgi")
                {
                    // A Video.cgi request without an Authorization header gets 401 with a Basic
                    // challenge, so a client must retry with credentials to receive the Snapshot
                    // bytes.
                    if (req.Authorization == null)
                    {
                        ctx.Response.StatusCode = 401;
                        ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                        body = new byte[0];
                    }
                    else
                        body = Snapshot;
                }
                else if (Replies.TryGetValue(req.Method + " " + req.Url, out reply))
                    body = Encoding.ASCII.GetBytes("0\nOK\n" + reply);
                else
                {
                    ctx.Response.StatusCode = 404;
                    body = new byte[0];
                }
                // Setting the length from the chosen body tells the client where even an empty 401
                // or 404 body ends.
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public Request Last(string urlStart)
        {
            // Returns the newest matching request, or null when no recorded URL starts with
            // urlStart.
            lock (Requests) return Requests.FindLast(r => r.Url.StartsWith(urlStart));
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
