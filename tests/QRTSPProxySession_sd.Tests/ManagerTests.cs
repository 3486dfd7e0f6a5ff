/*
 * Drives the proxy manager directly, without the program's Main, by handing it sockets the tests
 * accept from themselves and collecting its status text from OnOutMessage. Each manager gets a
 * fake RTSP source's URL as its Param, and the status lines land in one list in arrival order, so
 * the tests can check both which lines came and their order. The first test covers HTTP
 * tunnelling, where a GET registers a client under its session cookie and a POST with that cookie
 * attaches to it. The second covers clients that disconnect or cannot reach the source.
 */
using System.Collections.Generic;
using System.Linq;
using QRTSPProxyComponent;
using Xunit;

namespace QRTSPProxySession_sd.Tests
{
    public class ManagerTests
    {
        static CQRTSPManager_Proxy Manager(string strParam, List<string> lines)
        {
            var manager = new CQRTSPManager_Proxy { Param = strParam };
            // The list is locked on each add because the tests also read it under the same lock
            // while waiting for lines raised after a client disconnects.
            manager.OnOutMessage += m => { lock (lines) lines.Add(m.SourceMessage); };
            return manager;
        }

        static bool Add(CQRTSPManager_Proxy manager, HandedClient client)
        {
            // AddTarget gets the accepted socket wrapped in a session, plus the bytes the client
            // sent first and their count.
            return manager.AddTarget(new CQRTSPSession_Proxy(client.Accepted), client.FirstBytes, client.FirstBytes.Length);
        }

        static bool Check(CQRTSPManager_Proxy manager, HandedClient client)
        {
            // CheckHttpTarget gets only the raw socket. Below, it returns true for a POST whose
            // cookie matches a live GET, and false for a second GET or for a POST sent after its
            // GET was removed.
            return manager.CheckHttpTarget(client.Accepted, client.FirstBytes, client.FirstBytes.Length);
        }

        [Fact]
        public void PostJoinsOnlyALiveGetWithTheSameCookieAndClosesWithIt()
        {
            var lines = new List<string>();
            using (var source = new FakeSource())
            using (var get = new HandedClient("GET /cam HTTP/1.0\r\nx-sessioncookie: abc\r\n\r\n"))
            using (var getAgain = new HandedClient("GET /cam HTTP/1.0\r\nx-sessioncookie: abc\r\n\r\n"))
            using (var post = new HandedClient("POST /cam HTTP/1.0\r\nX-SessionCookie: abc\r\n\r\nT1BUSU9OUw=="))
            using (var late = new HandedClient("POST /cam HTTP/1.0\r\nx-sessioncookie: abc\r\n\r\n"))
            {
                var manager = Manager(source.Url, lines);
                Assert.True(Add(manager, get));
                // A second GET with a cookie already in use is refused and adds no status line, as
                // the exact list below shows.
                Assert.False(Check(manager, getAgain));
                // The POST's header name differs in case from the GET's, yet it still attaches, so
                // the cookie header is matched regardless of case. The attach is reported under
                // the GET's target id 1.
                Assert.True(Check(manager, post));
                Assert.Equal(new[] { "TargetAdded 1", "HttpAttached 1" }, lines);

                // Removing target 1 also closes the attached POST connection: reading for text
                // that never comes returns empty. A later POST with the same cookie then finds no
                // live GET.
                Assert.True(manager.RemoveTarget("1"));
                Assert.Equal("", post.ReadUntil("never"));
                Assert.False(Check(manager, late));
                manager.Stop();
            }
        }

        [Fact]
        public void ClientThatEndsOrCannotReachTheSourceIsDropped()
        {
            var lines = new List<string>();
            using (var source = new FakeSource())
            using (var client = new HandedClient(Helpers.Options(1)))
            using (var late = new HandedClient(Helpers.Options(2)))
            {
                var manager = Manager(source.Url, lines);
                Assert.True(Add(manager, client));
                client.ReadUntil("\r\n\r\n");
                // Once the client closes its end, the proxy closes its own connection to the
                // source and reports TargetRemoved 1 without any call from the test.
                client.Client.Close();
                Helpers.WaitFor(() => source.WaitConnection(0).Closed);
                Helpers.WaitFor(() => { lock (lines) return lines.Contains("TargetRemoved 1"); });

                var port = Helpers.ClosedPort();
                // Pointing Param at a port from ClosedPort makes reaching the source fail. Adding
                // the next client then returns false, closes it and reports TargetFailed with id
                // 2, so ids keep counting past removed targets.
                manager.Param = "rtsp://127.0.0.1:" + port + "/cam";
                Assert.False(Add(manager, late));
                Assert.Equal("", late.ReadUntil("never"));
                manager.Stop();
                // OpenSource on the same unreachable Param returns false, and the count of three
                // lines below shows it adds no status line.
                Assert.False(manager.OpenSource());
                lock (lines)
                {
                    Assert.Equal(new[] { "TargetAdded 1", "TargetRemoved 1" }, lines.Take(2));
                    Assert.StartsWith("TargetFailed 2 ", lines[2]);
                    Assert.Equal(3, lines.Count);
                }
            }
        }
    }
}
