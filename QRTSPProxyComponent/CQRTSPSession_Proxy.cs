using System.Net.Sockets;

namespace QRTSPProxyComponent
{
    /// <summary>
    /// One client of the proxy: its socket, its own connection to the source and, for RTSP over
    /// HTTP, the POST leg attached to this GET client.
    /// </summary>
    public class CQRTSPSession_Proxy
    {
        #region Constructor
        public CQRTSPSession_Proxy(Socket socket)
        {
            this.Socket = socket;
        }
        #endregion

        #region Property
        /// <summary>
        /// The client socket
        /// </summary>
        public Socket Socket { get; private set; }
        /// <summary>
        /// The connection to the source made for this client
        /// </summary>
        public Socket Source { get; set; }
        /// <summary>
        /// Client id, given by CQRTSPManager_Proxy.AddTarget
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// x-sessioncookie of an RTSP-over-HTTP GET, else null
        /// </summary>
        public string SessionCookie { get; set; }
        /// <summary>
        /// The RTSP-over-HTTP POST leg of this GET client
        /// </summary>
        public CQRTSPSession_Proxy HttpPost { get; set; }
        #endregion

        #region Public
        /// <summary>
        /// Closes the client, its source connection and its POST leg.
        /// </summary>
        public void Close()
        {
            CloseSocket(this.Socket);
            CloseSocket(this.Source);
            var post = this.HttpPost;
            if (post != null)
            {
                post.Close();
            }
        }
        #endregion

        static void CloseSocket(Socket socket)
        {
            if (socket != null)
            {
                socket.Close();
            }
        }
    }
}
