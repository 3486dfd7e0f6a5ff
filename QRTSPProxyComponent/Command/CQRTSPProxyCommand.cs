namespace QRTSPProxyComponent.Command
{
    /// <summary>
    /// A command to the proxy session, exchanged as XML (enums by name).
    /// </summary>
    public class CQRTSPProxyCommand
    {
        public enum CommmandTypes { OpenSource, Request, Remove };

        public CommmandTypes CommandType { get; set; }
        /// <summary>
        /// OpenSource: the source URL, rtsp://host[:port]/path (port 554 if not given).
        /// </summary>
        public string Param { get; set; }
        /// <summary>
        /// Request: the client socket handed over and the bytes already read from it.
        /// </summary>
        public CQRTSPProxyChildData ChildData { get; set; }
        /// <summary>
        /// Remove: the client id given by its TargetAdded message.
        /// </summary>
        public string RemoveClientData { get; set; }
    }
}
