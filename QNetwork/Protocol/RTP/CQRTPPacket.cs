namespace QNetwork.Protocol.RTP
{
    /// <summary>
    /// One RTP packet handed to a parser.
    /// </summary>
    public class CQRTPPacket
    {

    }
}
