/*
 * Handler that fills a response for a given request and has a cache manager attached.
 */
using System;

namespace QNetwork.Protocol.Http
{
    public interface IQHttpProcess
    {
        bool Process(CQHttpRequest request, CQHttpResponse response,Object obj);
        IQHttpCacheManager Caches { get; set; }
    }
}
