using System;

namespace QRecordService.Define
{
    /// <summary>
    /// 合併播放檔資料: one recorded file and the span merged from it.
    /// </summary>
    public class CQMergePlayFileData
    {
        /// <summary>
        /// 合併開始時間
        /// </summary>
        public DateTime Begin_Merge { get; set; }
        /// <summary>
        /// 合併結束時間
        /// </summary>
        public DateTime End_Merge { get; set; }
        /// <summary>
        /// 檔案路徑
        /// </summary>
        public string File { get; set; }
    }
}
