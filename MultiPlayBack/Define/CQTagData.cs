namespace MultiPlayBack.Define
{
    /// <summary>
    /// Tag of a player slot: its index and the kind of player in it.
    /// </summary>
    public class CQTagData
    {
        public int Index { get; set; }

        public PlaybackData.Types Type { get; set; }
    }
}
