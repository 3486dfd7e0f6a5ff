/*
 * One HTTP connection, with its current request and response, its remote endpoint, open and close
 * calls, and an end check.
 */
using System.Net;


namespace QNetwork.Protocol.Http
{
    public interface IQHttpSession
    {
        CQHttpRequest Request { get; set; }
        CQHttpResponse Response { get; set; }
        bool IsEnd();
        IPEndPoint RemoteEnd();
        bool Open();
        bool Close();

    } 

}
