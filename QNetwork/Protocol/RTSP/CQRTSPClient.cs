namespace QNetwork.Protocol.RTSP
{
    /// <summary>
    /// An RTSP client connection to a source.
    /// </summary>
    public class CQRTSPClient
    {

    }
}
