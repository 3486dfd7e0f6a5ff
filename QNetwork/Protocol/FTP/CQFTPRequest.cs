namespace QNetwork.Protocol.FTP
{
    /// <summary>
    /// One command received from an FTP client.
    /// </summary>
    public class CQFTPRequest
    {

    }
}
