namespace QRTSPProxyComponent
{
    /// <summary>
    /// A status line of CQRTSPManager_Proxy, e.g. "SourceOpened 127.0.0.1:554" or "TargetAdded 1".
    /// </summary>
    public class CQRTSPManager_Proxy_Messgae
    {
        public string SourceMessage { get; set; }
    }
}
