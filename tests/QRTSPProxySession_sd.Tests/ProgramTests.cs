/*
 * Runs the whole proxy program end to end inside the test process. ProxyRun starts Main on a
 * background thread with an encoded OpenSource command as its argument. It feeds later commands
 * through a replaced stdin and collects the status lines Main writes to stdout. Clients are
 * accepted locally, and their sockets are duplicated into a SocketInformation and passed in a
 * Request command with the bytes they first sent, so the proxy takes over the live connection.
 * Tests read status lines with Next strictly in order, and Dispose ends the input and waits for
 * Main.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using QRTSPProxyComponent;
using QRTSPProxyComponent.Command;
using Xunit;

namespace QRTSPProxySession_sd.Tests
{
    /// <summary>
    /// Runs the program's Main in this process: stdin and stdout are swapped for queues, and the
    /// clients are handed over with DuplicateAndClose to this same process (Mono cannot take a
    /// socket from another one).
    /// </summary>
    sealed class ProxyRun : IDisposable
    {
        /// <summary>
        /// Only ReadLine reads the queue. It blocks until a line is queued, and it returns null
        /// once CompleteAdding has been called and the queue is empty, which is how the input ends.
        /// </summary>
        sealed class QueueReader : TextReader
        {
            readonly BlockingCollection<string> m_Lines;
            public QueueReader(BlockingCollection<string> lines) { m_Lines = lines; }
            public override string ReadLine()
            {
                string line;
                return m_Lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }

        /// <summary>
        /// Every char is buffered, and each '\n' pushes the buffered text to the queue with '\r'
        /// dropped, so a line ending in either "\r\n" or "\n" becomes one entry. A last line
        /// without '\n' is never queued.
        /// </summary>
        sealed class LineWriter : TextWriter
        {
            readonly BlockingCollection<string> m_Lines;
            readonly StringBuilder m_Line = new StringBuilder();
            public LineWriter(BlockingCollection<string> lines) { m_Lines = lines; }
            public override Encoding Encoding { get { return Encoding.UTF8; } }
            public override void Write(char value)
            {
                if (value == '\n') { m_Lines.Add(m_Line.ToString()); m_Line.Clear(); }
                else if (value != '\r') m_Line.Append(value);
            }
        }

        /// <summary>
        /// Lines for Main's stdin. Completing this collection is what ends the input.
        /// </summary>
        readonly BlockingCollection<string> m_In = new BlockingCollection<string>();
        /// <summary>
        /// Lines Main wrote to stdout, one per entry, read by Next and NoMoreLines.
        /// </summary>
        readonly BlockingCollection<string> m_Out = new BlockingCollection<string>();
        /// <summary>
        /// Clients handed to the proxy, kept so Dispose can close the test's ends after Main has
        /// been joined.
        /// </summary>
        readonly List<HandedClient> m_Clients = new List<HandedClient>();
        readonly Thread m_Main;

        public ProxyRun(string strParam)
        {
            // SetIn and SetOut replace process-wide streams, so runs go one at a time. The first
            // test starts its second run only after the first is disposed.
            Console.SetIn(new QueueReader(m_In));
            Console.SetOut(new LineWriter(m_Out));
            // Main gets one argument string whose third word is the encoded OpenSource command
            // carrying the source URL.
            var arg = "proxy 0 " + Encode(new CQRTSPProxyCommand { CommandType = CQRTSPProxyCommand.CommmandTypes.OpenSource, Param = strParam });
            // Loads the program assembly by name and invokes its entry point with a string array,
            // as if the program were started from the command line.
            var main = Assembly.Load("QRTSPProxySession_sd").EntryPoint;
            // A background thread, so a Main that never returns does not keep the test host alive.
            m_Main = new Thread(() => main.Invoke(null, new object[] { new[] { arg } })) { IsBackground = true };
            m_Main.Start();
        }

        /// <summary>
        /// Serializes the command with XmlSerializer and Base64-encodes the bytes, which keeps each
        /// command on one line for the line-based stdin. The start argument and every later command
        /// use this same form.
        /// </summary>
        public static string Encode(CQRTSPProxyCommand command)
        {
            var ms = new MemoryStream();
            new XmlSerializer(typeof(CQRTSPProxyCommand)).Serialize(ms, command);
            return Convert.ToBase64String(ms.ToArray());
        }

        public void Send(string line) { m_In.Add(line); }
        public void Send(CQRTSPProxyCommand command) { Send(Encode(command)); }

        /// <summary>
        /// Accepts a client carrying the given first request, then duplicates its socket for this
        /// process's id, which also closes the local Socket object. It sends a Request command with
        /// the SocketInformation and the client's first bytes, and keeps the client end for the
        /// test to read and write.
        /// </summary>
        public HandedClient Hand(string strRequest)
        {
            var client = new HandedClient(strRequest);
            m_Clients.Add(client);
            // Mono's DuplicateAndClose gives out the same descriptor and leaves the old handle to
            // its finalizer, which would close it under the proxy: mark that handle as given away.
            var handle = (SafeHandle)typeof(Socket).GetField("m_Handle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client.Accepted);
            var info = client.Accepted.DuplicateAndClose(Process.GetCurrentProcess().Id);
            handle.SetHandleAsInvalid();
            Send(new CQRTSPProxyCommand
            {
                CommandType = CQRTSPProxyCommand.CommmandTypes.Request,
                ChildData = new CQRTSPProxyChildData { SocketInfo = info, Data = client.FirstBytes }
            });
            return client;
        }

        /// <summary>The next status line: Base64 of UTF-8 XML with a BOM, root CQRTSPManager_Proxy_Messgae.</summary>
        public string Next()
        {
            string line;
            // Waits up to five seconds per line, so a missing status line fails the test instead
            // of hanging it.
            Assert.True(m_Out.TryTake(out line, 5000), "no status line");
            var bytes = Convert.FromBase64String(line);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            Assert.Contains("<CQRTSPManager_Proxy_Messgae", Encoding.UTF8.GetString(bytes));
            var xml = new XmlSerializer(typeof(CQRTSPManager_Proxy_Messgae));
            // The serializer reads the bytes directly, BOM included, and only SourceMessage is
            // returned, such as "TargetAdded 1".
            return ((CQRTSPManager_Proxy_Messgae)xml.Deserialize(new MemoryStream(bytes))).SourceMessage;
        }

        public void NoMoreLines()
        {
            string line;
            // Passes only if nothing arrives within half a second.
            Assert.False(m_Out.TryTake(out line, 500), "unexpected status line");
        }

        /// <summary>Sends a line (null: ends the input) and tells whether Main returned within 5 s.</summary>
        public bool End(string line)
        {
            // Null completes the queue, so QueueReader.ReadLine returns null as at end of input.
            // Any other text, such as "exit", is sent as a raw line.
            if (line == null) m_In.CompleteAdding(); else Send(line);
            return m_Main.Join(5000);
        }

        public void Dispose()
        {
            // Ending the input first lets Main return before the client ends are closed. The join
            // gives up after five seconds.
            if (!m_In.IsAddingCompleted) m_In.CompleteAdding();
            m_Main.Join(5000);
            foreach (var client in m_Clients) client.Dispose();
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void StartOpensTheSourceNamedByTheThirdWord()
        {
            using (var source = new FakeSource())
            using (var run = new ProxyRun(source.Url))
            {
                // The status line names host:port from the URL, and the proxy's first connection
                // to the source, index 0, is closed again afterwards.
                Assert.Equal("SourceOpened 127.0.0.1:" + source.Port, run.Next());
                Helpers.WaitFor(() => source.WaitConnection(0).Closed);
            }
            // A refused port gives a line that starts with SourceFailed and host:port, followed by
            // a reason after the space.
            var port = Helpers.ClosedPort();
            using (var run = new ProxyRun("rtsp://127.0.0.1:" + port + "/cam"))
                Assert.StartsWith("SourceFailed 127.0.0.1:" + port + " ", run.Next());
        }

        [Fact]
        public void HandedClientGetsTheSourceRepliesThroughTheProxy()
        {
            using (var source = new FakeSource())
            using (var run = new ProxyRun(source.Url))
            {
                // Consumes SourceOpened so that the next call to Next returns the TargetAdded
                // line.
                run.Next();
                var client = run.Hand(Helpers.Options(1));
                Assert.Equal("TargetAdded 1", run.Next());
                Assert.Contains("RTSP/1.0 200 OK\r\nCSeq: 1\r\n", client.ReadUntil("\r\n\r\n"));
                // The client's first bytes reach the source unchanged on connection 1, after the
                // opening connection 0.
                Assert.Equal(Helpers.Options(1), source.TextOf(1, Helpers.Options(1).Length));

                client.Send("DESCRIBE rtsp://127.0.0.1/cam RTSP/1.0\r\nCSeq: 2\r\n\r\n");
                var reply = client.ReadUntil("H264/90000\r\n");
                Assert.Contains("CSeq: 2\r\nContent-Type: application/sdp", reply);
                // The DESCRIBE reply carries the fake source's SDP unchanged after the headers.
                Assert.EndsWith(FakeSource.Sdp, reply);
            }
        }

        [Fact]
        public void SecondClientAndHttpTunnelReachTheSource()
        {
            using (var source = new FakeSource())
            using (var run = new ProxyRun(source.Url))
            {
                run.Next();
                var first = run.Hand(Helpers.Options(1));
                Assert.Equal("TargetAdded 1", run.Next());
                // A GET with a session cookie is added as a target of its own, with id 2.
                run.Hand("GET /cam HTTP/1.0\r\nx-sessioncookie: abc\r\nAccept: application/x-rtsp-tunnelled\r\n\r\n");
                Assert.Equal("TargetAdded 2", run.Next());
                // The POST body is the Base64 of an OPTIONS request, and the Content-Length is far
                // larger than the body sent. The source receives the POST's raw first bytes on its
                // third connection, and the attach is reported under the GET's id 2.
                var post = run.Hand("POST /cam HTTP/1.0\r\nx-sessioncookie: abc\r\nContent-Length: 32767\r\n\r\n"
                    + Convert.ToBase64String(Encoding.ASCII.GetBytes(Helpers.Options(2))));
                Assert.Equal("HttpAttached 2", run.Next());
                Assert.Equal(Encoding.ASCII.GetString(post.FirstBytes), source.TextOf(3, post.FirstBytes.Length));
                // A POST whose cookie matches no GET is not attached. It is added as an ordinary
                // target with id 3.
                run.Hand("POST /cam HTTP/1.0\r\nx-sessioncookie: zzz\r\n\r\n");
                Assert.Equal("TargetAdded 3", run.Next());
                // The first client is still answered after the tunnel traffic.
                Assert.Contains("CSeq: 1", first.ReadUntil("\r\n\r\n"));
            }
        }

        [Fact]
        public void OpenSourceLineSendsLaterClientsToTheNewSource()
        {
            using (var source = new FakeSource())
            using (var second = new FakeSource())
            using (var run = new ProxyRun(source.Url))
            {
                run.Next();
                var first = run.Hand(Helpers.Options(1));
                Assert.Equal("TargetAdded 1", run.Next());
                // An OpenSource command on stdin switches the source for clients added later, and
                // its status line names the new host:port.
                run.Send(new CQRTSPProxyCommand { CommandType = CQRTSPProxyCommand.CommmandTypes.OpenSource, Param = second.Url });
                Assert.Equal("SourceOpened 127.0.0.1:" + second.Port, run.Next());

                var next = run.Hand(Helpers.Options(2));
                Assert.Equal("TargetAdded 2", run.Next());
                Assert.Equal(Helpers.Options(2), second.TextOf(1, Helpers.Options(2).Length));
                Assert.Contains("CSeq: 2", next.ReadUntil("\r\n\r\n"));
                first.Send(Helpers.Options(3));
                Assert.Contains("CSeq: 3", first.ReadUntil("CSeq: 3"));
                // The first client's later request still goes to the first source, on the same
                // connection 1, right after its first request.
                Assert.Equal(Helpers.Options(1) + Helpers.Options(3), source.TextOf(1, 2 * Helpers.Options(1).Length));
            }
        }

        [Fact]
        public void RemoveDropsOnlyThatClient()
        {
            using (var source = new FakeSource())
            using (var run = new ProxyRun(source.Url))
            {
                run.Next();
                var one = run.Hand(Helpers.Options(1));
                Assert.Equal("TargetAdded 1", run.Next());
                var two = run.Hand(Helpers.Options(2));
                Assert.Equal("TargetAdded 2", run.Next());
                one.ReadUntil("\r\n\r\n");

                // Remove names the target by its id as text.
                run.Send(new CQRTSPProxyCommand { CommandType = CQRTSPProxyCommand.CommmandTypes.Remove, RemoveClientData = "1" });
                Assert.Equal("TargetRemoved 1", run.Next());
                // Reading for text that never comes returns empty once the proxy has closed client
                // 1.
                Assert.Equal("", one.ReadUntil("never"));
                // Connection 1 is client 1's link to the source, and it is closed too.
                Helpers.WaitFor(() => source.WaitConnection(1).Closed);

                // Removing an id that has no target adds no status line, as NoMoreLines checks,
                // and client 2 keeps working.
                run.Send(new CQRTSPProxyCommand { CommandType = CQRTSPProxyCommand.CommmandTypes.Remove, RemoveClientData = "7" });
                two.Send(Helpers.Options(3));
                Assert.Contains("CSeq: 3", two.ReadUntil("CSeq: 3"));
                run.NoMoreLines();
            }
        }

        [Theory]
        [InlineData("exit")]
        [InlineData(null)]
        public void StopLineOrEndOfInputClosesEverythingAndReturns(string line)
        {
            using (var source = new FakeSource())
            using (var run = new ProxyRun(source.Url))
            {
                run.Next();
                var client = run.Hand(Helpers.Options(1));
                Assert.Equal("TargetAdded 1", run.Next());
                client.ReadUntil("\r\n\r\n");

                // For both "exit" and end of input, Main returns within five seconds and closes
                // the client and its source link without writing a status line.
                Assert.True(run.End(line));
                Helpers.WaitFor(() => source.WaitConnection(1).Closed);
                Assert.Equal("", client.ReadUntil("never"));
                run.NoMoreLines();
            }
        }

        [Fact]
        public void BadLineIsLoggedAndSkipped()
        {
            // Trace output is captured because bad stdin lines are reported through Trace, not on
            // stdout.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                using (var source = new FakeSource())
                using (var run = new ProxyRun(source.Url))
                {
                    run.Next();
                    // Neither a line that is not Base64 nor valid Base64 of foreign XML stops the
                    // loop: the next Request is still handled.
                    run.Send("not base64!");
                    run.Send(Convert.ToBase64String(Encoding.UTF8.GetBytes("<Other/>")));
                    run.Hand(Helpers.Options(1));
                    Assert.Equal("TargetAdded 1", run.Next());
                }
                // The log holds the Base-64 format error and the text of the foreign XML.
                var text = log.ToString();
                Assert.Contains("Base-64", text);
                Assert.Contains("<Other/>", text);
            }
            finally
            {
                // Removing the listener in finally keeps it from collecting trace output of other
                // tests.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
