/*
 * Holds the content codings from an Accept-Encoding request header or a Content-Encoding response
 * header. Parse appends tokens from a header value, Copy replaces the list with another instance's
 * list, and ToString returns only the first coding for writing back into a header. CanEncoding is
 * computed from the list, so it is false whenever the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



namespace QNetwork.Protocol.Http.Define
{
    /// <summary>
    /// request 协议格式为 Accept-Encoding : gzip, deflate 
    /// response 协议格式为 Content-Encoding : gzip
    /// </summary>
    public class CQEncoding
    {
        //广告 客户端能够理解哪些编码格式
        public const string Name_Request = "Accept-Encoding";
        //客户端告知服务器将以某种格式发包数据
        public const string Name_Response = "Content-Encoding";

        //是否支持编码
        public bool CanEncoding { get { return EncodingTypes.Count > 0; } }
       //支持的格式列表，没有数据时 则修改CanEncoding设置为false
        public List<string> EncodingTypes { get; set; }

        public CQEncoding()
        {
            this.EncodingTypes = new List<string>();
        }

        /// <summary>
        /// Appends to the existing list rather than replacing it, and always returns true; data
        /// must not be null, since Split is called on it.
        /// </summary>
        public bool Parse(string data)
        {
            //分析格式
            bool result = true;

            // Separators match as whole strings, so "gzip , deflate" yields gzip and deflate, and
            // empty entries from a trailing comma are dropped.
            string[] list = data.Split(new string[]{" , ", ", ", " ,", ","},StringSplitOptions.RemoveEmptyEntries);
            this.EncodingTypes.AddRange(list);
            return result;
        }

        /// <summary>
        /// 将远程协议数据拷贝到该实例
        /// 协议格式不匹配 则会导致逻辑错误
        /// </summary>
        /// <param name="data"></param>
        public void Copy(CQEncoding data)
        {
            this.EncodingTypes.Clear();
            this.EncodingTypes.AddRange(data.EncodingTypes);
        }

        public override string ToString()
        {
            //解析格式
            string result = "";

            //只支持第一个 
            if (this.EncodingTypes.Count > 0)
            {
                result = this.EncodingTypes.First();
            }

            return result;
        }
    }
}
