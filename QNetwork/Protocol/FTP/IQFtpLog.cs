/*
 * Callback contract that receives FTP response and request objects, one method per direction.
 */
namespace QNetwork.Protocol.FTP
{
    public interface IQFtpLog
    {
        void ServerMessage(CQFTPResponse data);
        void ClientMessage(CQFTPRequest data);
    }
}
