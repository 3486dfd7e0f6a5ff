using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QRecordUIDB.CGI;
using QRecordUIDB.CGI.Define;
using QRecordUIDB.Define.Cache;
using Xunit;
using VideoTypes = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes;

namespace QRecordUIDB.Tests
{
    public class CameraCGITests : IDisposable
    {
        const string Capability = "POST /cgi-bin/nobody/Capability.cgi?action=get";
        const string Config = "/cgi-bin/user/Config.cgi";
        readonly StandInCamera m_Camera = new StandInCamera();

        public void Dispose() { m_Camera.Dispose(); }

        /// <summary>
        /// Fills in the connection fields every client needs, so one helper builds LoginCGI,
        /// VideoCGI and TriggerCGI.
        /// </summary>
        T Client<T>() where T : QRecordUIDB.CGI.CGI, new()
        {
            return new T { IP = "127.0.0.1", Port = m_Camera.Port, Account = "admin", Password = "pass" };
        }

        [Fact]
        public void LoginReadsTheCameraIdentity()
        {
            // Reply lines are key=value. Video-NbrOfSources becomes the int Channel, and
            // Product-ID-Minor becomes ProductID_Mirror.
            m_Camera.Replies["GET /cgi-bin/guest/Login.cgi"] = "Video-System=NTSC\nProduct-Name=IPCAM-1\nProduct-ID=A01\nProduct-ID-Minor=B02\nMAC-Address=00:11:22:33:44:55\nFirmware-Version=1.2.3\nVideo-NbrOfSources=4\n";
            var login = Client<LoginCGI>();
            login.GetData();

            Assert.Equal(new object[] { "00:11:22:33:44:55", 4, "A01", "B02", "IPCAM-1", "NTSC", "1.2.3" },
                new object[] { login.MAC, login.Channel, login.ProductID, login.ProductID_Mirror, login.Product_Name, login.Video_System, login.FW_Version });
            // Credentials go as HTTP Basic auth: the Base64 of account:password in UTF-8.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:pass")), m_Camera.Last("/cgi-bin/guest/Login.cgi").Authorization);
        }

        [Fact]
        public void CheckTypeSortsTheCameraByItsFunctions()
        {
            var watch = Stopwatch.StartNew();
            // Profile alone or with Audio gives the _Porfile type, and ResolutionIndependent alone
            // gives the _Resolution type. With neither function the type is _362_3, and with both
            // the type ends as the value the cache was seeded with. A Function line last in the
            // reply, with no line end after it, is still read.
            foreach (var c in new[] {
                Tuple.Create("Capability.Function=Profile,Audio\nCapability.Video.Resolution=D1", VideoTypes.Melbetra_Porfile),
                Tuple.Create("Capability.Function=ResolutionIndependent\nCapability.Video.Resolution=D1", VideoTypes.Melbetra_Resolution),
                Tuple.Create("Capability.Function=Audio\nCapability.Video.Resolution=D1", VideoTypes.Melbetra_362_3),
                // the trimmed reply has no line end after a last Function line
                Tuple.Create("Capability.Video.Resolution=D1\nCapability.Function=Profile", VideoTypes.Melbetra_Porfile),
                Tuple.Create("Capability.Function=Profile,ResolutionIndependent\n", VideoTypes.Dynacolor),
                Tuple.Create("Capability.Function=Profile\n", VideoTypes.Melbetra_Porfile) })
            {
                m_Camera.Replies[Capability] = c.Item1;
                var cache = new CQCameraInfoCache { VideoType = VideoTypes.Dynacolor };
                Assert.True(Client<VideoCGI>().CheckType(cache));
                Assert.Equal(c.Item2, cache.VideoType);
            }
            // six requests in a row to one camera: each response has to be released
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), watch.Elapsed.ToString());
            Assert.Equal("action=get", m_Camera.Last("/cgi-bin/nobody/Capability.cgi").Body);

            // Starting and stopping a listener on port 0 yields a local port with nothing behind
            // it, so connecting there fails.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            var none = new CQCameraInfoCache { VideoType = VideoTypes.Dynacolor };
            var video = new VideoCGI { IP = "127.0.0.1", Port = port };
            // On a failed request CheckType returns false, sets the type to None and leaves
            // something in Error.
            Assert.False(video.CheckType(none));
            Assert.Equal(VideoTypes.None, none.VideoType);
            Assert.NotNull(video.Error);
        }

        [Fact]
        public void ProfileCameraStreamsKeepH26xProfilesAndBindAsProfiles()
        {
            m_Camera.Replies[Capability] = "Capability.Function=Profile\n";
            // Template for one profile's keys; string.Format fills in the profile number.
            string p = "Media.Profiles.Profile{0}.VideoEncoderConfiguration.";
            // Profile 1 is a full H264 profile, 2 is MJPG, 3 is H265 with max and auto as its
            // bitrate and frame rate, and 4 is JPEG with only its encoding.
            m_Camera.Replies["POST " + Config] = "Media.Profiles.VideoResolution.Value=1920x1080,1280x720\n" +
                string.Format(p + "Encoding=H264\n" + p + "EncodingList=H264,H265\n" + p + "Quality=0.6\n" + p + "RateControl.BitrateLimit=4096\n" + p + "RateControl.FrameRateLimit=25\n" + p + "Resolution.Width=1920\n" + p + "Resolution.Height=1080\n", 1) +
                string.Format(p + "Encoding=MJPG\n" + p + "Quality=1\n", 2) +
                string.Format(p + "Encoding=H265\n" + p + "Quality=0.1\n" + p + "RateControl.BitrateLimit=max\n" + p + "RateControl.FrameRateLimit=auto\n" + p + "Resolution.Width=640\n" + p + "Resolution.Height=360\n", 3) +
                string.Format(p + "Encoding=JPEG\n", 4);
            CQCameraInfoCache cache;
            Assert.True(Client<VideoCGI>().GetData(out cache));

            Assert.Equal(VideoTypes.Melbetra_Porfile, cache.VideoType);
            Assert.Equal(new[] { "1920x1080", "1280x720" }, cache.Resolutions_Camera);
            // Only the H264 and H265 profiles become streams, named "profile" plus their number.
            // Here max and auto come out as 3000 and 30.
            Assert.Equal(new[] { "profile1|H264|1920x1080|0.6|4096|25", "profile3|H265|640x360|0.1|3000|30" },
                cache.Videos.Select(v => string.Join("|", v.NickName, v.Encoding, v.Resolution, v.Quality, v.BitRate, v.FrameRate)));
            // The whole Media category is fetched with one POST.
            Assert.Equal("action=get&category=Media.*", m_Camera.Last(Config).Body);

            var bound = VideoData.FromCache(cache);
            // Both profiles bind under /live/video/h264 plus the nickname, H265 included. Quality
            // 0.6 maps to HIGH and 0.1 to BASIC.
            Assert.Equal(new[] { "/live/video/h264/profile1|HIGH", "/live/video/h264/profile3|BASIC" }, bound.Select(v => v.Suffix + "|" + v.Quality));
            // The encoding choices come from profile 1's EncodingList.
            Assert.Equal(new[] { "H264", "H265" }, bound[0].Encodings);
            Assert.Equal(cache.Resolutions_Camera, bound[0].ResolutionList);
        }

        [Fact]
        public void ResolutionAndOlderCameraStreamsBindByResolution()
        {
            m_Camera.Replies[Capability] = "Capability.Function=ResolutionIndependent\n";
            // The _Resolution type reads the Video.I0.H264 category with a GET. ResolutionList
            // gives the streams in order, each with its own Quality, MaxBitrate and Framerate.
            m_Camera.Replies["GET " + Config + "?action=get&category=Video.I0.H264.*"] = "Video.I0.H264.ResolutionList=HD1080P;HD720P\nVideo.I0.H264.HD1080P.Quality=HIGH\nVideo.I0.H264.HD1080P.MaxBitrate=6000\nVideo.I0.H264.HD1080P.Framerate=30\nVideo.I0.H264.HD720P.Quality=BASIC\nVideo.I0.H264.HD720P.MaxBitrate=2000\nVideo.I0.H264.HD720P.Framerate=15\n";
            CQCameraInfoCache cache;
            Client<VideoCGI>().GetData(out cache);
            Assert.Equal(new[] { "HD1080P|HIGH|6000|30", "HD720P|BASIC|2000|15" }, cache.Videos.Select(v => string.Join("|", v.Resolution, v.Quality, v.BitRate, v.FrameRate)));
            // Resolution streams bind to /live/h264/ plus the resolution name.
            Assert.Equal(new[] { "/live/h264/HD1080P|HIGH", "/live/h264/HD720P|BASIC" }, VideoData.FromCache(cache).Select(v => v.Suffix + "|" + v.Quality));

            m_Camera.Replies[Capability] = "Capability.Function=Audio\n";
            // Capability.Video.Resolution lists D1 and CIF. The single stream takes D1 and binds
            // to /live/h264 with both names as its resolution list.
            m_Camera.Replies["POST /cgi-bin/nobody/Capability.cgi"] = "Capability.Video.Resolution=D1,CIF\n";
            Client<VideoCGI>().GetData(out cache);
            Assert.Equal(VideoTypes.Melbetra_362_3, cache.VideoType);
            Assert.Equal("H264|D1", string.Join(";", cache.Videos.Select(v => v.NickName + "|" + v.Resolution)));
            var bound = VideoData.FromCache(cache).Single();
            Assert.Equal("/live/h264", bound.Suffix);
            Assert.Equal(new[] { "D1", "CIF" }, bound.ResolutionList);
        }

        [Fact]
        public void SetConfigWritesTheKeysOfEachCameraType()
        {
            m_Camera.Replies["POST " + Config] = "";
            var video = Client<VideoCGI>();
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // A culture with a comma decimal separator checks that Quality is still written as
                // 0.6 with a point.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                video.SetConfig("H264", "1920x1080", 4096, 25, "HIGH", VideoTypes.Melbetra_Porfile, 2);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            string p = "Media.Profiles.Profile2.VideoEncoderConfiguration.";
            // The _Porfile type writes six keys of the numbered profile, with HIGH written as 0.6.
            Assert.Equal("action=set&" + p + "Encoding=H264&" + p + "Resolution.Width=1920&" + p + "Resolution.Height=1080&" + p + "Quality=0.6&" + p + "RateControl.FrameRateLimit=25&" + p + "RateControl.BitrateLimit=4096", m_Camera.Last(Config).Body);

            video.SetConfig("H264", "SXGA", 2000, 15, "BASIC", VideoTypes.Melbetra_Resolution);
            // The _Resolution type writes quality, frame rate and bitrate under a camera
            // resolution name; here the input SXGA is written as HD720P.
            Assert.Equal("action=set&Video.I0.H264.HD720P.Quality=BASIC&Video.I0.H264.HD720P.Framerate=15&Video.I0.H264.HD720P.MaxBitrate=2000", m_Camera.Last(Config).Body);

            video.SetConfig("H264", "D1", 2000, 15, "BASIC", VideoTypes.Melbetra_362_3);
            // The _362_3 type writes Framerate=1, the resolution, System=NTSC and the stream
            // format; the given frame rate 15 and bitrate 2000 do not appear.
            Assert.Equal("action=set&Video.I0.Framerate=1&Video.I0.H264.Resolution=D1&Video.I0.System=NTSC&Video.I0.StreamFormat=H264", m_Camera.Last(Config).Body);
        }

        [Fact]
        public void SnapshotNeedsAnMjpgProfileAndComesBackWhole()
        {
            m_Camera.Replies[Capability] = "Capability.Function=Profile\n";
            // GET template that reads one profile's encoding.
            string get = "GET " + Config + "?action=get&category=Media.Profiles.Profile{0}.VideoEncoderConfiguration.Encoding";
            m_Camera.Replies[string.Format(get, 1)] = "Media.Profiles.Profile1.VideoEncoderConfiguration.Encoding=H264\n";
            m_Camera.Replies[string.Format(get, 2)] = "Media.Profiles.Profile2.VideoEncoderConfiguration.Encoding=MJPG\n";
            m_Camera.Replies["POST " + Config + "?action=set&Media.Profiles.Profile2.VideoEncoderConfiguration.Encoding=JPEG"] = "";
            // A 10000-byte image with varying byte values, so a short or shifted copy would not
            // compare equal.
            m_Camera.Snapshot = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            var video = Client<VideoCGI>();

            Assert.True(video.CanGetSnapshot());
            // CanGetSnapshot stops at profile 2, the first MJPG one, and never queries profile 3.
            Assert.Null(m_Camera.Last(Config + "?action=get&category=Media.Profiles.Profile3"));
            Assert.True(video.SetConfigCanSnapshot(2));
            // The set request carries its key in the query and sends an empty body; it switches
            // profile 2's encoding to JPEG.
            Assert.Equal("", m_Camera.Last(Config + "?action=set").Body);

            var ms = new MemoryStream();
            // Two stale bytes are written first. GetSanpshot replaces them, leaving exactly the
            // image, and rewinds the stream to 0.
            ms.Write(new byte[] { 9, 9 }, 0, 2);
            Assert.True(video.GetSanpshot(ms));
            Assert.Equal(m_Camera.Snapshot, ms.ToArray());
            Assert.Equal(0, ms.Position);
            Assert.StartsWith("Basic ", m_Camera.Last("/cgi-bin/guest/Video.cgi").Authorization);
        }

        [Fact]
        public void TriggersAreReadAndSet()
        {
            // Trigger reads and sets both use GET.
            m_Camera.Replies["GET /cgi-bin/nobody/Capability.cgi?action=get"] = "Capability.Remote.Event.Trigger.Method=MOTION,ALARM,VLOSS\n";
            m_Camera.Replies["GET " + Config + "?action=get&category=Notification.*"] = "Notification.Trigger.Motion=ENABLE\nNotification.Trigger.Alarm=DISABLE\nNotification.Trigger.Duration=20\n";
            m_Camera.Replies["GET " + Config + "?action=set&Notification.Trigger.Alarm=ENABLE"] = "";
            m_Camera.Replies["GET " + Config + "?action=set&Notification.Trigger.Duration=30"] = "";
            var trigger = Client<TriggerCGI>();

            CQCameraTriggerCache cache;
            Assert.True(trigger.GetTirgger(out cache));
            // Each method in the capability list yields one trigger. Motion and Alarm take their
            // names and values from the Notification keys, ENABLE being True. VLOSS has no
            // Notification key, so it keeps the list's spelling and is False.
            Assert.Equal(new[] { "Motion|True", "Alarm|False", "VLOSS|False" }, cache.Triggers.Select(t => t.Name + "|" + t.Value));
            Assert.Equal(20, cache.Duration);
            // The capability query is the first request made.
            Assert.Equal("/cgi-bin/nobody/Capability.cgi?action=get", m_Camera.Requests[0].Url);

            Assert.True(trigger.SetTrigger("Alarm", true));
            Assert.True(trigger.SetTriggerDuration(30));
            // No reply is registered for setting Motion, so the call returns false.
            Assert.False(trigger.SetTrigger("Motion", false));

            m_Camera.Replies.Remove("GET /cgi-bin/nobody/Capability.cgi?action=get");
            // Without the capability reply, the whole read fails.
            Assert.False(trigger.GetTirgger(out cache));
        }

        [Fact]
        public void SessionIdIsTheHeadOfTheMd5OfMacAndKeyAndMacsAreColonHex()
        {
            string id;
            Assert.True(CQEagleEyesPush.BuildSessionID("KEY1", "00:11:22:33:44:55", out id));
            // This key and MAC give this 20-digit upper-case hex id.
            Assert.Equal("CD1992C2C92AE038A78C", id);

            System.Collections.Generic.List<string> macs;
            Assert.True(CQEagleEyesPush.GetMAC(out macs));
            // Every MAC that GetMAC returns must be upper-case hex pairs joined by colons.
            Assert.All(macs, m => Assert.Matches("^[0-9A-F]{2}(:[0-9A-F]{2})+$", m));
        }

        /// <summary>Sends the push host's requests to the stand-in camera, over plain HTTP.</summary>
        class PushHost : IWebRequestCreate
        {
            /// <summary>
            /// Static because RegisterPrefix keeps the first creator registered for a prefix, so
            /// later tests reach that instance only through this field.
            /// </summary>
            public static int Port;
            public WebRequest Create(Uri uri)
            {
                var request = WebRequest.Create("http://127.0.0.1:" + Port + uri.PathAndQuery);
                // A five-second timeout, so a request with no reply fails instead of hanging the
                // test.
                request.Timeout = 5000;
                return request;
            }
        }

        [Fact]
        public void PushSendsTheEncodedMessageAndEventTime()
        {
            const string mac = "00:11:22:33:44:55";
            PushHost.Port = m_Camera.Port;
            WebRequest.RegisterPrefix("https://push.service.example/", new PushHost());
            // The key lookup answers KEY=K1, and the expected session id is built from that same
            // key.
            m_Camera.Replies["GET /cgi-bin/GetKey.cgi?MAC=" + mac] = "KEY=K1";
            string id;
            CQEagleEyesPush.BuildSessionID("K1", mac, out id);
            // The message is percent-encoded (space as %20, & as %26, = as %3D), and ServerTime is
            // the given UTC time in Unix seconds.
            string url = "/cgi-bin/Message.cgi?SessionID=" + id + "&Target=Iphone&MAC=" + mac + "&String=Door%20%26%20Gate%3D2&ServerTime=1577836800&Channel=3&PlayMethod=DownloadPlayBack";
            m_Camera.Replies["GET " + url] = "";

            // three in a row: each key and message response has to be released
            var pushed = Enumerable.Range(0, 3).Select(i => CQEagleEyesPush.Push2Server(mac, "Door & Gate=2", new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), 3)).ToArray();
            // The last message request must match this URL exactly, so parameter order and
            // encoding are fixed.
            Assert.Equal(url, m_Camera.Last("/cgi-bin/Message.cgi").Url);
            Assert.Equal(new[] { true, true, true }, pushed);
        }
    }
}
