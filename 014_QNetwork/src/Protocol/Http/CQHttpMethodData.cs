namespace QNetwork.Protocol.Http
{
    /// <summary>
    /// An HTTP method with the key it is known by.
    /// </summary>
    public class CQHttpMethodData
    {
        public int Key { get; set; }
        public string Method { get; set; }

        public CQHttpMethodData(int key, string method)
        {
            this.Key = key;
            this.Method = method;
        }

        public CQHttpMethodData(string method)
        {
            this.Method = method;
        }
    }
}
