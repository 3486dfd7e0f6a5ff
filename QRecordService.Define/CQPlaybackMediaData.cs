namespace QRecordService.Define
{
    /// <summary>
    /// 回放媒體資料: one &lt;MediaData&gt; item of a playback push.
    /// </summary>
    public class CQPlaybackMediaData
    {
    }
}
