namespace QNetwork.Protocol.FTP
{
    /// <summary>
    /// One reply the FTP server sends.
    /// </summary>
    public class CQFTPResponse
    {

    }
}
