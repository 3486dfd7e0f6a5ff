/*
 * Holds cache entries, lets them process a request and response pair, and returns expired entries
 * through IsTimeOut's out list.
 */
using System;
using System.Collections.Generic;

namespace QNetwork.Protocol.Http
{
    public interface IQHttpCacheManager
    {
        bool Add(IQHttpCache data);
        QHttpCacheResults Process(CQHttpRequest request, CQHttpResponse response, Object obj);
        bool Remove(IQHttpCache data);
        bool IsTimeOut(out List<IQHttpCache> datas);
    }

}
