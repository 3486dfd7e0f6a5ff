/*
 * Carries one preview snapshot: its capture time, four image paths from source down to small with
 * their sizes, and raw data with its format. AddPreviewSnapshot inserts it into the table as one
 * row.
 */
using System;
using System.Windows;

namespace QRecordComponent.DB.Define
{
    /// <summary>
    /// 預覽快照資料
    /// </summary>
    public class CQPreviewSnapshotData
    {
        /// <summary>
        /// 拍攝時間
        /// </summary>
        public DateTime Time
        {
            // Passed to BuildFleid when the row is inserted, rather than being bound as a
            // parameter.
            get;
            set;
        }
        /// <summary>
        /// 來源檔路徑
        /// </summary>
        public string ImageSrc
        {
            get;
            set;
        }
        /// <summary>
        /// 大檔路徑
        /// </summary>
        public string ImageL
        {
            get;
            set;
        }
        /// <summary>
        /// 中檔路徑
        /// </summary>
        public string ImageM
        {
            get;
            set;
        }
        /// <summary>
        /// 小檔路徑
        /// </summary>
        public string ImageS
        {
            get;
            set;
        }
        /// <summary>
        /// 來源檔大小
        /// </summary>
        public Size ImageSrc_Size
        {
            // This is System.Windows.Size, so Width and Height are doubles, and they are written
            // into the Width and Height columns of the matching image.
            get;
            set;
        }
        /// <summary>
        /// 大大小
        /// </summary>
        public Size ImageL_Size
        {
            get;
            set;
        }
        /// <summary>
        /// 中檔大小
        /// </summary>
        public Size ImageM_Size
        {
            get;
            set;
        }
        /// <summary>
        /// 小檔大小
        /// </summary>
        public Size ImageS_Size
        {
            get;
            set;
        }
        /// <summary>
        /// 原始資料
        /// </summary>
        public string Raw
        {
            get;
            set;
        }
        /// <summary>
        /// 原始資料格式
        /// </summary>
        public string Raw_Format
        {
            get;
            set;
        }

        /// <summary>
        /// Every string starts empty and every size starts at 0 by 0, so a snapshot inserted
        /// without further setup stores empty text and zero sizes. Time is not set and stays at
        /// DateTime.MinValue.
        /// </summary>
        public CQPreviewSnapshotData()
        {
            this.Raw = "";
            this.Raw_Format = "";
            this.ImageSrc = "";
            this.ImageL = "";
            this.ImageM = "";
            this.ImageS = "";
            this.ImageSrc_Size = new Size();
            this.ImageL_Size = new Size();
            this.ImageM_Size = new Size();
            this.ImageS_Size = new Size();
        }
    }
}
