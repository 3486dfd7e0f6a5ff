/*
 * Tests MELBETRA_CGI against StandInRecorder, a local HttpListener that serves only Time.cgi with
 * action=get. It also tests AVC2AVI.TransformFile and the WPF theme resource of the PlaybackSkin
 * assembly. StandInRecorder rejects a wrong login with 401 and a Basic challenge, and can hold its
 * reply for DelayMilliseconds. The tests use this to reach MELBETRA_CGI's error and timeout paths,
 * checking the result code and CGIError each time. The conversion test writes random bytes into a
 * temporary folder and removes the folder in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using AVI;
using PlaybackSkin.CGI;
using Xunit;

namespace PlaybackSkin.Tests
{
    /// <summary>
    /// Stand-in recorder on 127.0.0.1: answers Time.cgi with a Basic challenge, then "0\nOK\n<time>\n".
    /// </summary>
    sealed class StandInRecorder : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly Thread m_Thread;
        public int Port { get; }
        public int DelayMilliseconds { get; set; }

        public StandInRecorder()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The port comes from a probe on port 0, stopped before HttpListener binds the same
            // number.
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            m_Thread = new Thread(Serve) { IsBackground = true };
            m_Thread.Start();
        }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch (Exception) { return; }
                // Any failure while answering, such as a client that has already given up, is
                // swallowed so that the loop keeps serving.
                try
                {
                    // Only admin:admin is accepted, so a MELBETRA_CGI with no Password set must
                    // send that login for the first test to pass.
                    string strExpected = "Basic " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:admin"));
                    // A wrong path or action gives 404 before the login is checked.
                    if (context.Request.Url.AbsolutePath != "/cgi-bin/supervisor/Time.cgi"
                        || context.Request.QueryString["action"] != "get")
                    {
                        context.Response.StatusCode = 404;
                    }
                    else if (context.Request.Headers["Authorization"] != strExpected)
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"NVR\"");
                    }
                    else
                    {
                        // Sleeping before the write lets a client's timeout run out first; the
                        // default of 0 answers at once.
                        Thread.Sleep(DelayMilliseconds);
                        // The reply is three lines: status 0, then OK, then the time as yyyy/MM/dd
                        // HH:mm:ss. The first test expects this time back as 2024-01-25 13:45:10.
                        byte[] body = Encoding.ASCII.GetBytes("0\nOK\n2024/01/25 13:45:10\n");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }

    public class PlaybackSkinTests
    {
        [Fact]
        public void LastRecordTimeIsReadFromTheRecorder()
        {
            using (var recorder = new StandInRecorder())
            {
                // IP carries host and port together.
                var cgi = new MELBETRA_CGI { IP = "127.0.0.1:" + recorder.Port, TimeOut = 5000 };
                Assert.Equal(MELBETRA_CGI.Enum_QueryResult.OK, cgi.GetNVRLastRecordTime(out DateTime date));
                Assert.Equal(new DateTime(2024, 1, 25, 13, 45, 10), date);
                // On success CGIError stays null.
                Assert.Null(cgi.CGIError);
            }
        }

        [Fact]
        public void WrongPasswordOrSlowReplyGivesError()
        {
            using (var recorder = new StandInRecorder())
            {
                var cgi = new MELBETRA_CGI { IP = "127.0.0.1:" + recorder.Port, Password = "wrong", TimeOut = 5000 };
                Assert.Equal(MELBETRA_CGI.Enum_QueryResult.Error, cgi.GetNVRLastRecordTime(out DateTime date));
                var error = Assert.IsType<WebException>(cgi.CGIError);
                // The WebException keeps the HTTP response, so its status code shows the 401.
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);

                // The reply comes after 1 s; the default TimeOut of 300 ms gives up before.
                recorder.DelayMilliseconds = 1000;
                // A new MELBETRA_CGI brings TimeOut back to its default.
                cgi = new MELBETRA_CGI { IP = "127.0.0.1:" + recorder.Port };
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.Equal(MELBETRA_CGI.Enum_QueryResult.Error, cgi.GetNVRLastRecordTime(out date));
                // Returning before 1000 ms shows that the call gave up before the delayed reply.
                Assert.True(watch.ElapsedMilliseconds < 1000, watch.ElapsedMilliseconds + " ms");
                Assert.Equal(WebExceptionStatus.Timeout, Assert.IsType<WebException>(cgi.CGIError).Status);
            }
        }

        [Fact]
        public void TransformFileWritesTheOutputAndReportsProgress()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(strFolder);
            try
            {
                // The file names contain non-ASCII characters and a space, so the test also checks
                // that such paths reach the converter intact.
                string strInput = Path.Combine(strFolder, "錄影 1.avc");
                string strOutput = Path.Combine(strFolder, "錄影 1.avi");
                // 300 KB of seeded random content; the output is expected to hold exactly these
                // bytes.
                var data = new byte[300 * 1024];
                new Random(1).NextBytes(data);
                File.WriteAllBytes(strInput, data);

                var calls = new List<int[]>();
                // Records each (state, percent) pair in call order.
                AVC2AVI.Filter filter = (state, percent) => calls.Add(new[] { state, percent });
                Assert.Equal(0, AVC2AVI.TransformFile(strInput, strOutput, filter));
                // Keeps the delegate reachable until TransformFile has returned, so the collector
                // cannot reclaim it while it may still be called.
                GC.KeepAlive(filter);

                Assert.Equal(data, File.ReadAllBytes(strOutput));
                // The first call is state 0 at 0 percent and the last is state 2 at 100 percent.
                // More than three calls means progress was also reported in between.
                Assert.Equal(new[] { 0, 0 }, calls[0]);
                Assert.Equal(new[] { 2, 100 }, calls[calls.Count - 1]);
                Assert.True(calls.Count > 3);
            }
            finally
            {
                // The recursive delete removes input and output together.
                Directory.Delete(strFolder, true);
            }
        }

        [Fact]
        public void SeekBarThemeIsWhereWpfLooksForIt()
        {
            var assembly = typeof(MELBETRA_CGI).Assembly;
            var names = new List<string>();
            // WPF compiles XAML into "<assembly name>.g.resources" under lowercase .baml keys and
            // looks up a library's default styles at themes/generic.baml. This key must exist for
            // those styles to load.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("PlaybackSkin.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    names.Add((string)entry.Key);
                }
            }
            Assert.Contains("themes/generic.baml", names);
        }
    }
}
