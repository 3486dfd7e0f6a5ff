/*
 * Lists the media codecs a stream can be tagged with; None is the default zero value.
 */
namespace QNetwork
{
    public enum Codecs
    {
        None,
        H264,
        H265,
        MP4VES,
        ULAW
    }
}
