namespace QNetwork.Protocol.RTSP.Define
{
    /// <summary>
    /// The transport carrying the RTP media for a session.
    /// </summary>
    public enum OverTypes
    {
        UDP,
        TCP,
        HTTP,
        Multicast
    }
}
