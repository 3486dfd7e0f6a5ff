namespace QNetwork.Protocol.FTP
{
    /// <summary>
    /// One entry of a directory listing.
    /// </summary>
    public class CQFtpProcess_ListData
    {

    }
}
