namespace QNetwork.Protocol.FTP
{
    /// <summary>
    /// One FTP client connection.
    /// </summary>
    public class CQFTPSession
    {

    }
}
