namespace QNetwork.Protocol.Http
{
    /// <summary>
    /// One HTTP request handed to a process, a session or a cache.
    /// </summary>
    public class CQHttpRequest
    {

    }
}
