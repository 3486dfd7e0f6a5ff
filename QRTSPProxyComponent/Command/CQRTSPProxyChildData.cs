using System.Net.Sockets;

namespace QRTSPProxyComponent.Command
{
    /// <summary>
    /// A client handed over to the proxy: its duplicated socket and the first bytes read from it.
    /// </summary>
    public class CQRTSPProxyChildData
    {
        public SocketInformation SocketInfo { get; set; }
        public byte[] Data { get; set; }
    }
}
