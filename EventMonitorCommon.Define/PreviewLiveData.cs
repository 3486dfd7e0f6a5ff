/*
 * Carries a flag saying whether a preview can open, plus the snapshot folder and file name.
 */
using AxVideoDecoderLib;

namespace EventMonitorCommon.Define
{
    public class PreviewLiveData
    {
        public PreviewLiveData()
        { }

        public bool CanOpen { get; set; }
        public string SnapshotFolder { get; set; }
        public string SnapshotFullname { get; set; }
    }
}
