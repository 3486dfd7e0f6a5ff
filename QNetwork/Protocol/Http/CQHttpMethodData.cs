namespace QNetwork.Protocol.Http
{
    /// <summary>
    /// An HTTP method with the key it is known by.
    /// </summary>
    public class CQHttpMethodData
    {

    }
}
