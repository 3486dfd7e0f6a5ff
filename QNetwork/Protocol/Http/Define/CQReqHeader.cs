/*
 * Builds an HTTP request line that defaults to GET / HTTP/1.1; ToString joins method, query and
 * protocol with spaces and ends the line with CRLF.
 */
namespace QNetwork.Protocol.Http.Define
{
    public class CQReqHeader
    {
        public string Protocol { get; set; }
        public string Query { get; set; }
        public string Method { get; set; }

        public CQReqHeader()
        {
            this.Method = "GET";
            this.Protocol = "HTTP/1.1";
            this.Query = "/";
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}\r\n",Method,Query,Protocol);
        }
    }
}
