/*
 * Describes one recorded file of a camera stream: its path, begin and end time, whether recording
 * is still going on, and its delete, event and Edge states. An object can be built empty, from the
 * five core values, or as a copy of another instance. ToString gives a one-line summary of the
 * time span, the file and the stream.
 */
using System;
using System.Globalization;

namespace QRecordComponent.DB.Define
{
    /// <summary>
    /// 播放檔案資料
    /// </summary>
    public class CQPlayFileMangerData
    {
        #region enmu
        /// <summary>
        /// 刪除狀態
        /// </summary>
        public enum CanDeleteStates
        {
            /// <summary>
            /// None is the first member, so it is the value every new object starts with.
            /// </summary>
            None,
            Deleting
        }
        /// <summary>
        /// 事件記錄狀態
        /// </summary>
        public enum EventRecordStates
        {
            None,
            NoCheck,
            HasEvent,
            NoEvent
        }

        /// <summary>
        /// Marks a file's Edge state as given by MelbetraEdge.
        /// </summary>
        public enum MelbetraEdgeTypes
        {
            /// <summary>
            /// None is the starting value for a new object unless it is copied from another
            /// instance.
            /// </summary>
            None,
            Edge,
            Done,
            EdgeFile
        }

        #endregion

        #region Constructor
        public CQPlayFileMangerData()
        {
        }

        /// <summary>
        /// Copies all eleven properties one by one, and a null argument throws before any copy is
        /// made. The strings are shared but immutable, so a later change to either object does not
        /// affect the other.
        /// </summary>
        public CQPlayFileMangerData(CQPlayFileMangerData data)
        {
            this.Begin = data.Begin;
            this.CanDeleteState = data.CanDeleteState;
            this.End = data.End;
            this.EventRecordState = data.EventRecordState;
            this.File = data.File;
            this.IsRecording = data.IsRecording;
            this.PostTime = data.PostTime;
            this.PreTime = data.PreTime;
            this.PreviewSnapshotDB = data.PreviewSnapshotDB;
            this.StreamKey = data.StreamKey;
            this.MelbetraEdge = data.MelbetraEdge;
        }

        /// <summary>
        /// Sets only the five core values. Both states and MelbetraEdge stay at None, PreTime and
        /// PostTime stay at 0, and PreviewSnapshotDB stays null.
        /// </summary>
        public CQPlayFileMangerData(int streamkey, DateTime begin, DateTime end, string file, bool isrecording)
        {
            this.StreamKey = streamkey;
            this.File = file;
            this.Begin = begin;
            this.End = end;
            this.IsRecording = isrecording;
        }
        #endregion

        #region Property

        /// <summary>
        /// 攝影機Key
        /// </summary>
        public int StreamKey
        {
            get;
            set;
        }
        /// <summary>
        /// 檔名
        /// </summary>
        public string File
        {
            get ;
            set ;
        }
        /// <summary>
        /// 起始時間
        /// </summary>
        public DateTime Begin
        {
            get;
            set;
        }
        /// <summary>
        /// 結束時間
        /// </summary>
        public DateTime End
        {
            get;
            set;
        }
        /// <summary>
        /// 此檔案是否仍在錄製中
        /// </summary>
        public bool IsRecording
        {
            get;
            set;
        }
        /// <summary>
        /// 刪除狀態
        /// </summary>
        public CanDeleteStates CanDeleteState
        {
            get;
            set;
        }
        /// <summary>
        /// 事件錄影的查詢狀態
        /// </summary>
        public EventRecordStates EventRecordState
        {
            get;
            set;
        }
        /// <summary>
        /// 事件錄影之前錄多久
        /// </summary>
        public int PreTime
        {
            get; 
            set;
        }
        /// <summary>
        /// 事件結束後繼續錄多久
        /// </summary>
        public int PostTime
        {
            get;
            set;
        }
        /// <summary>
        /// 此檔隔所屬的預覽快照資料庫
        /// </summary>
        public string PreviewSnapshotDB
        {
            get;
            set;
        }
        /// <summary>
        /// Edge 狀態
        /// </summary>
        public MelbetraEdgeTypes MelbetraEdge
        {
            get;
            set;
        }
        #endregion

        #region Method
        /// <summary>
        /// Unlike the event entry's four digits, times here show three fractional-second digits in
        /// invariant culture, so the text is the same on any locale. Only Begin, End, File and
        /// StreamKey appear in it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Begin:{0}, End:{1}, File:{2}, StreamKey={3}", Begin.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo), End.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo), this.File, this.StreamKey);
        }
        #endregion
    }
}
