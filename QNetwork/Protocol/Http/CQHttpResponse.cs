namespace QNetwork.Protocol.Http
{
    /// <summary>
    /// The HTTP response filled from a request.
    /// </summary>
    public class CQHttpResponse
    {

    }
}
