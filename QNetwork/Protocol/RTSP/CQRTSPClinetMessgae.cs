namespace QNetwork.Protocol.RTSP
{
    /// <summary>
    /// A status message of a CQRTSPClient.
    /// </summary>
    public class CQRTSPClinetMessgae
    {

    }
}
