namespace WelviMex.HTTP
{
    /// <summary>
    /// Base of the HTTP messages. Nothing reads a member of it yet.
    /// </summary>
    public class CQHttpHeader
    {

    }
}
