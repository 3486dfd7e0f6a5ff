namespace QNetwork.Protocol.Http.Define
{
    /// <summary>
    /// The content type of one pushed chunk.
    /// </summary>
    public class CQContentType
    {

    }
}
