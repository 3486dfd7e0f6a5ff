/*
 * Local TCP servers for the RTSP proxy session tests. FakeSource accepts any number of
 * connections, each on its own thread, and logs every byte into a Connection. It answers OPTIONS
 * and DESCRIBE with the request's CSeq, and tests poll its state through WaitConnection and
 * TextOf. HandedClient sets up a connected socket pair whose first request has already been read.
 * Helpers supplies polling with a limit of about 5 s, a freed port number and an OPTIONS request
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace QRTSPProxySession_sd.Tests
{
    /// <summary>
    /// Test stand-in for the RTSP camera: listens on 127.0.0.1, records what each connection sends and
    /// answers OPTIONS and DESCRIBE.
    /// </summary>
    sealed class FakeSource : IDisposable
    {
        /// <summary>
        /// Content-Length is taken from Sdp.Length, which equals the byte count because the text is
        /// ASCII.
        /// </summary>
        public const string Sdp = "v=0\r\ns=cam\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n";

        public sealed class Connection
        {
            public readonly MemoryStream Received = new MemoryStream();
            /// <summary>
            /// Set by the serving thread when the peer closes or a receive fails; volatile so that
            /// test threads polling it see the change.
            /// </summary>
            public volatile bool Closed;
            /// <summary>
            /// Locks Received just as the serving thread does, so a read never overlaps a write;
            /// the text grows as more bytes arrive.
            /// </summary>
            public string Text { get { lock (Received) return Encoding.ASCII.GetString(Received.ToArray()); } }
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which Port reads back.
        /// </summary>
        readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<Connection> Connections = new List<Connection>();

        public FakeSource()
        {
            m_Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }
        public string Url { get { return "rtsp://127.0.0.1:" + Port + "/cam"; } }

        /// <summary>
        /// Waits about 5 s for the connection with this 0-based index to be accepted, and fails the
        /// test otherwise.
        /// </summary>
        public Connection WaitConnection(int index)
        {
            Helpers.WaitFor(() => { lock (Connections) return Connections.Count > index; });
            lock (Connections) return Connections[index];
        }

        /// <summary>What connection <paramref name="index"/> received, once it holds at least that many bytes.</summary>
        public string TextOf(int index, int length)
        {
            var c = WaitConnection(index);
            Helpers.WaitFor(() => c.Text.Length >= length);
            return c.Text;
        }

        void Accept()
        {
            try
            {
                // Runs until Dispose stops the listener; AcceptSocket then throws and the empty
                // catch ends the thread.
                while (true)
                {
                    var socket = m_Listener.AcceptSocket();
                    var c = new Connection();
                    // Added under the lock before its thread starts, so indexes follow accept
                    // order.
                    lock (Connections) Connections.Add(c);
                    new Thread(() => Serve(socket, c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        static void Serve(Socket socket, Connection c)
        {
            var buffer = new byte[4096];
            var pending = "";
            try
            {
                int n;
                // Receive returns 0 when the peer shuts down, which ends the loop.
                while ((n = socket.Receive(buffer)) > 0)
                {
                    lock (c.Received) c.Received.Write(buffer, 0, n);
                    // pending keeps the bytes after the last blank line, so a request split across
                    // reads is answered once it is complete.
                    pending += Encoding.ASCII.GetString(buffer, 0, n);
                    int end;
                    // Each request ends at the first CRLF CRLF; several requests in one read are
                    // answered in turn.
                    while ((end = pending.IndexOf("\r\n\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        var request = pending.Substring(0, end);
                        pending = pending.Substring(end + 4);
                        // The CSeq value is echoed in the reply; a request without one gets an
                        // empty CSeq.
                        var cseq = request.Split(new[] { "\r\n" }, StringSplitOptions.None)
                            .Where(l => l.StartsWith("CSeq:")).Select(l => l.Substring(5).Trim()).FirstOrDefault();
                        string reply = null;
                        // Other methods get no reply, but their bytes are still logged.
                        if (request.StartsWith("OPTIONS "))
                            reply = "RTSP/1.0 200 OK\r\nCSeq: " + cseq + "\r\nPublic: OPTIONS, DESCRIBE\r\n\r\n";
                        else if (request.StartsWith("DESCRIBE "))
                            reply = "RTSP/1.0 200 OK\r\nCSeq: " + cseq + "\r\nContent-Type: application/sdp\r\nContent-Length: "
                                + Sdp.Length + "\r\n\r\n" + Sdp;
                        if (reply != null)
                            socket.Send(Encoding.ASCII.GetBytes(reply));
                    }
                }
            }
            catch (Exception) { }
            // Set after the loop, whether it ended by a close or by an exception.
            c.Closed = true;
            socket.Close();
        }

        public void Dispose()
        {
            // Stops accepting new connections; open ones keep running until their peers close.
            m_Listener.Stop();
        }
    }

    /// <summary>
    /// The host's side of a hand-over: a client connects to the test's listener, sends its first
    /// request, and the test reads those bytes from the accepted socket.
    /// </summary>
    sealed class HandedClient : IDisposable
    {
        public TcpClient Client;
        public Socket Accepted;
        public byte[] FirstBytes;

        /// <summary>
        /// Connect completes against the listener's backlog before AcceptSocket is called, so both
        /// ends can be set up on one thread.
        /// </summary>
        public HandedClient(string strRequest)
        {
            var host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            Client = new TcpClient();
            // Reads on Client give up after 5 s instead of blocking a stuck test.
            Client.ReceiveTimeout = 5000;
            Client.Connect(IPAddress.Loopback, ((IPEndPoint)host.LocalEndpoint).Port);
            var bytes = Encoding.ASCII.GetBytes(strRequest);
            Client.GetStream().Write(bytes, 0, bytes.Length);
            Accepted = host.AcceptSocket();
            // Stopped once one socket is accepted, so no other client can connect.
            host.Stop();
            var buffer = new byte[4096];
            var ms = new MemoryStream();
            // Loops because one Receive may return only part of the sent bytes.
            while (ms.Length < bytes.Length)
                ms.Write(buffer, 0, Accepted.Receive(buffer));
            FirstBytes = ms.ToArray();
        }

        public void Send(string strRequest)
        {
            var bytes = Encoding.ASCII.GetBytes(strRequest);
            Client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads until the text holds <paramref name="strUntil"/>; "" at end of stream.</summary>
        public string ReadUntil(string strUntil)
        {
            var buffer = new byte[4096];
            var text = "";
            int n;
            // Stops as soon as the gathered text holds strUntil; any bytes after it from the same
            // read stay in the returned text.
            while (!text.Contains(strUntil) && (n = Client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                text += Encoding.ASCII.GetString(buffer, 0, n);
            return text;
        }

        public void Dispose()
        {
            Client.Close();
        }
    }

    static class Helpers
    {
        public static void WaitFor(Func<bool> condition)
        {
            // Up to 100 tries 50 ms apart, about 5 s, then a final check that fails the test if
            // the condition is still false.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int ClosedPort()
        {
            // Stopped right after binding, so nothing listens on the returned port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Options(int cseq)
        {
            // A minimal OPTIONS request with the given CSeq, ended by the blank line that
            // FakeSource looks for.
            return "OPTIONS rtsp://127.0.0.1/cam RTSP/1.0\r\nCSeq: " + cseq + "\r\n\r\n";
        }
    }
}
