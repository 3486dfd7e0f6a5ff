/*
 * Declares a request type that adds no members, inheriting everything from CQHttpHeader.
 */
namespace WelviMex.HTTP
{
    public class CQHttpRequest : CQHttpHeader
    {

    }
}
