/*
 * Contract that decides whether an FTP account and password may log in.
 */
namespace QNetwork.Protocol.FTP
{
    public interface IQFtpAuthorization
    {
        bool IsAhthOK(string account, string password);
    }
}
