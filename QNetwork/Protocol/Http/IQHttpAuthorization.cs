/*
 * Contract for HTTP authorization: it checks whether a method is supported and returns its data,
 * and it exposes nonce retrieval, a realm call and a nonce refresh interval.
 */
using System;

namespace QNetwork.Protocol.Http
{
    public interface IQHttpAuthorization
    {
        /// <summary>
        /// 命令是否被支持
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        bool IsSupportMethod(string method, out CQHttpMethodData data, object argument);
        bool GetNonce(out string nonce);
        bool GetRealm(string realm);
        TimeSpan RefreshNonce { get; set; }
    }
}
