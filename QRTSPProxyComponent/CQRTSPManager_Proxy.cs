using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QRTSPProxyComponent
{
    /// <summary>
    /// Relays the clients handed over to it to the RTSP source named by Param. Each client gets its
    /// own connection to the source; the bytes go through unchanged both ways. An RTSP-over-HTTP POST
    /// is relayed as the leg of the GET client with the same x-sessioncookie.
    /// </summary>
    public class CQRTSPManager_Proxy
    {
        const int DefaultPort = 554;
        const int ConnectTimeout = 3000;
        const string SessionCookieHeader = "x-sessioncookie";

        readonly object m_Lock = new object();
        readonly Dictionary<string, CQRTSPSession_Proxy> m_Targets = new Dictionary<string, CQRTSPSession_Proxy>();
        int m_LastID;
        bool m_Stopped;

        #region Event
        /// <summary>
        /// Status of the source and the clients; raised from any thread.
        /// </summary>
        public event Action<CQRTSPManager_Proxy_Messgae> OnOutMessage;
        #endregion

        #region Property
        /// <summary>
        /// Source URL, rtsp://host[:port]/path
        /// </summary>
        public string Param { get; set; }
        #endregion

        #region Public
        /// <summary>
        /// Checks that the source named by Param takes connections. Clients already relayed keep
        /// theirs; those added later go to this source.
        /// </summary>
        public bool OpenSource()
        {
            var strSource = this.Param;
            try
            {
                string strHost;
                int port;
                ParseParam(out strHost, out port);
                strSource = string.Format("{0}:{1}", strHost, port);
                ConnectSource(strHost, port).Close();
            }
            catch (Exception ex)
            {
                SendMessage(string.Format("SourceFailed {0} {1}", strSource, ex.Message));
                return false;
            }
            SendMessage("SourceOpened " + strSource);
            return true;
        }

        /// <summary>
        /// Connects the client to the source, sends it the bytes already read from the client and
        /// relays both ways until either side ends.
        /// </summary>
        public bool AddTarget(CQRTSPSession_Proxy session, byte[] data, int length)
        {
            lock (m_Lock)
            {
                session.ID = (++m_LastID).ToString();
            }
            try
            {
                OpenSourceFor(session, data, length);
            }
            catch (Exception ex)
            {
                session.Close();
                SendMessage(string.Format("TargetFailed {0} {1}", session.ID, ex.Message));
                return false;
            }
            session.SessionCookie = GetSessionCookie("GET", data, length);
            lock (m_Lock)
            {
                m_Targets[session.ID] = session;
            }
            SendMessage("TargetAdded " + session.ID);
            StartRelay(session);
            return true;
        }

        /// <summary>
        /// Attaches an RTSP-over-HTTP POST to the live GET client with the same x-sessioncookie.
        /// Returns false, leaving the socket as it is, for any other request or when the source
        /// can't be reached.
        /// </summary>
        public bool CheckHttpTarget(Socket socket, byte[] data, int length)
        {
            var strCookie = GetSessionCookie("POST", data, length);
            if (strCookie == null)
            {
                return false;
            }
            CQRTSPSession_Proxy target;
            lock (m_Lock)
            {
                target = m_Targets.Values.FirstOrDefault(t => t.SessionCookie == strCookie);
            }
            if (target == null)
            {
                return false;
            }
            var post = new CQRTSPSession_Proxy(socket) { SessionCookie = strCookie };
            try
            {
                OpenSourceFor(post, data, length);
            }
            catch (Exception)
            {
                // Left to AddTarget, which reports the failure under a client id.
                if (post.Source != null)
                {
                    post.Source.Close();
                }
                return false;
            }
            lock (m_Lock)
            {
                // The GET client may have ended meanwhile; the POST leg then goes with it.
                if (!m_Targets.ContainsKey(target.ID))
                {
                    post.Close();
                    return true;
                }
                if (target.HttpPost != null)
                {
                    target.HttpPost.Close();
                }
                target.HttpPost = post;
            }
            SendMessage("HttpAttached " + target.ID);
            StartRelay(post);
            return true;
        }

        /// <summary>
        /// Closes the client with that id, its POST leg and their source connections.
        /// </summary>
        public bool RemoveTarget(string id)
        {
            CQRTSPSession_Proxy target;
            lock (m_Lock)
            {
                if (id == null || !m_Targets.TryGetValue(id, out target))
                {
                    return false;
                }
                m_Targets.Remove(id);
            }
            target.Close();
            SendMessage("TargetRemoved " + id);
            return true;
        }

        /// <summary>
        /// Closes every client and source connection; no message is sent after this.
        /// </summary>
        public void Stop()
        {
            List<CQRTSPSession_Proxy> targets;
            lock (m_Lock)
            {
                m_Stopped = true;
                targets = m_Targets.Values.ToList();
                m_Targets.Clear();
            }
            foreach (var target in targets)
            {
                target.Close();
            }
        }
        #endregion

        #region Private
        void SendMessage(string strMessage)
        {
            lock (m_Lock)
            {
                var handler = OnOutMessage;
                if (!m_Stopped && handler != null)
                {
                    handler(new CQRTSPManager_Proxy_Messgae { SourceMessage = strMessage });
                }
            }
        }

        /// <summary>
        /// rtsp://[user:password@]host[:port]/path; the user info is not used.
        /// </summary>
        void ParseParam(out string strHost, out int port)
        {
            if (string.IsNullOrEmpty(this.Param))
            {
                throw new ArgumentException("No source URL");
            }
            var uri = new Uri(this.Param);
            if (uri.Scheme != "rtsp" || string.IsNullOrEmpty(uri.Host))
            {
                throw new FormatException("Not an RTSP URL: " + this.Param);
            }
            strHost = uri.Host;
            port = uri.Port > 0 ? uri.Port : DefaultPort;
        }

        static Socket ConnectSource(string strHost, int port)
        {
            var client = new TcpClient();
            var result = client.BeginConnect(strHost, port, null, null);
            if (!result.AsyncWaitHandle.WaitOne(ConnectTimeout))
            {
                client.Close();
                throw new TimeoutException("Connection timed out");
            }
            client.EndConnect(result);
            return client.Client;
        }

        void OpenSourceFor(CQRTSPSession_Proxy session, byte[] data, int length)
        {
            string strHost;
            int port;
            ParseParam(out strHost, out port);
            session.Source = ConnectSource(strHost, port);
            session.Source.Send(data, 0, length, SocketFlags.None);
        }

        /// <summary>
        /// The x-sessioncookie of an HTTP request with that method, else null.
        /// </summary>
        static string GetSessionCookie(string strMethod, byte[] data, int length)
        {
            var lines = Encoding.ASCII.GetString(data, 0, length).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith(strMethod + " ", StringComparison.Ordinal))
            {
                return null;
            }
            for (int i = 1; i < lines.Length && lines[i].Length > 0; i++)
            {
                var index = lines[i].IndexOf(':');
                if (index > 0 && string.Equals(lines[i].Substring(0, index).Trim(), SessionCookieHeader, StringComparison.OrdinalIgnoreCase))
                {
                    return lines[i].Substring(index + 1).Trim();
                }
            }
            return null;
        }

        void StartRelay(CQRTSPSession_Proxy session)
        {
            new Thread(() => Relay(session, session.Socket, session.Source)) { IsBackground = true }.Start();
            new Thread(() => Relay(session, session.Source, session.Socket)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Copies bytes from one side to the other until either ends, then closes the client (a POST
        /// leg closes only itself).
        /// </summary>
        void Relay(CQRTSPSession_Proxy session, Socket from, Socket to)
        {
            var buffer = new byte[65536];
            try
            {
                int count;
                while ((count = from.Receive(buffer)) > 0)
                {
                    to.Send(buffer, 0, count, SocketFlags.None);
                }
            }
            catch (Exception)
            {
                // A socket error or a closed socket ends the relay as the end of the stream does.
            }
            if (session.ID == null || !RemoveTarget(session.ID))
            {
                session.Close();
            }
        }
        #endregion
    }
}
