/*
 * A cache entry that either answers a request by filling the response or reports NoCache, and that
 * can report its own expiry.
 */
using System;

namespace QNetwork.Protocol.Http
{
    public enum QHttpCacheResults
    {
        Sucess,
        NoCache
    }

    public interface IQHttpCache
    {
        QHttpCacheResults ProcessCache(CQHttpRequest request, CQHttpResponse response,Object obj);
        bool IsTimeOut();
    }

}
