/*
 * Holds one recording stream of a camera for binding: its path on the camera, the RTSP URL built
 * from that path, recording state flags and the record recipe. Setting Record rebuilds URL from
 * the parent camera's IPData, so Camera_Parent has to be assigned first. CheckTimerRecord reads
 * the recipe's weekly schedule to decide whether the current half hour should be recorded. Compare
 * and Copy handle only the channel, recipe, event-snapshot and (for Copy) record path settings.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace QRecordUIDB.Define
{
    public class CameraStreamData : INotifyPropertyChanged
    {
        /// <summary>
        /// Written by BuildURL whenever Record changes, and starts as an empty string.
        /// </summary>
        string m_URL;
        string m_Record;
        RecordStatuss m_RecordStatus;
        EdgeStatuss m_EdgeStatus;
        Double m_EdgePrecent;
        bool m_IsRecording;
        bool m_IsSelect;
        bool m_IsAudio;
        bool m_IsManualRemove;
        bool m_IsAlreadyAddRecord;
        DateTime m_LastRecordTime;
        RecordRecipeData m_RecordRecipe;
        bool m_IsEventSnapshot;
        int m_Channel;
        string m_RecordErrInfo;

        /// <summary>
        /// 關聯到cameradata上的device list key
        /// </summary>
        public int DeviceListKey { get; set; }

        /// <summary>
        /// stream list的鍵值，這個數值是用來視別stream 的
        /// </summary>
        public int Key { get; set; }

        //--------------

        public CameraStreamData()
        {
            // Starts at DateTime.MinValue until LastRecordTime is assigned.
            m_LastRecordTime = DateTime.MinValue;
            RecordRecipe = new RecordRecipeData();
            m_URL = "";
            m_RecordErrInfo = "";
            
            
        }

        /// <summary>
        /// Camera_Parent is assigned before Record because the Record setter calls BuildURL, which
        /// reads the parent's IPData. With the order reversed, a null parent would throw. Fields
        /// not listed here, such as IsAudio, IsSelect, IsRecording and EdgeStatus, keep their
        /// defaults.
        /// </summary>
        public CameraStreamData(CameraStreamData data) {
            Camera_Parent = data.Camera_Parent;
            DeviceListKey = data.DeviceListKey;
            RecordRecipe = data.RecordRecipe;
            Key = data.Key;
            Record = data.Record;
            IsEventSnapshot = data.IsEventSnapshot;
            m_LastRecordTime = data.m_LastRecordTime;
            m_Channel = data.m_Channel;
            m_RecordErrInfo = data.m_RecordErrInfo;
            RecordStatus = data.RecordStatus;
            
        }

        void BuildURL()
        {
            if(!string.IsNullOrEmpty(Camera_Parent.IPData.Account) && !string.IsNullOrEmpty(Camera_Parent.IPData.Password))
                URL = string.Format("rtsp://{0}:{1}@{2}:{3}{4}", Camera_Parent.IPData.Account, Camera_Parent.IPData.Password, Camera_Parent.IPData.IP, Camera_Parent.IPData.Port, m_Record);
            else
                URL = string.Format("rtsp://{0}:{1}{2}", Camera_Parent.IPData.IP, Camera_Parent.IPData.Port, m_Record);
        }

        /// <summary>
        /// 判斷目前時間是否要錄影
        /// </summary>
        /// <param name="datetime"></param>
        /// <param name="iseventrecord">是否為 Event 狀態下的錄影，比如說motion 與 trigger</param>
        /// <returns></returns>
        public bool CheckTimerRecord(DateTime datetime, out bool iseventrecord)
        {
            bool bret = true;
            iseventrecord = false;
            // Any mode other than Timer returns true, with iseventrecord left false.
            if (RecordRecipe.RecordMode == RecordRecipeData.RecordModes.Timer)
            {
                // DayOfWeek becomes the day count, with Sunday as 0, so ts measures the time since
                // the start of the week.
                TimeSpan ts = new TimeSpan((int)datetime.DayOfWeek, datetime.Hour, datetime.Minute, datetime.Second);
                
                // The cast applies to TotalMinutes before the division, which gives a half-hour
                // slot from 0 to 335. Doubling it reads every second character of Schedule, so
                // Schedule needs at least 671 characters. Example: Tuesday 10:45 gives 2*1440 +
                // 645 = 3525 minutes, slot 117 and index 234.
                int idx = (int)ts.TotalMinutes / 30;
                idx *= 2;

                char status = RecordRecipe.Schedule[idx];
                // '1' records as a timed recording, and '2' records and flags the recording as an
                // event recording. Any other character turns recording off for that slot.
                switch (status)
                {
                    case '1':
                        bret = true;

                        break;
                    case '2':
                        iseventrecord = bret = true;
                        break;

                    default:
                        bret = false;
                        break;
                }
            }


            return bret;
        }

        /// <summary>
        /// Appends this stream's Key to the parent's RecordFolder. With SaveDir "C:\", camera
        /// IPData.Key 5 and stream Key 2, the result is C:\5\2\.
        /// </summary>
        public string StreamFolder {
            get {
                return string.Format(@"{0}{1}\", Camera_Parent.RecordFolder, Key);
            }
        }

        public CameraData Camera_Parent { get; set; }

        /// <summary>
        /// Xml parser 使用的
        /// </summary>
        public bool IsExtention { get; set; }

        /// <summary>
        /// 是否要手動移除，當使用者做了移除能知道是使用者自動移除的
        /// </summary>
        public bool IsManualRemove
        {
            get {
                return m_IsManualRemove;
            }
            set {
                m_IsManualRemove = value;
                Update("IsManualRemove");
            }
        }

        public bool IsSelect
        {
            get {
                return m_IsSelect;
            }
            set {
                m_IsSelect = value;
                Update("IsSelect");
            }
        }

        public bool IsRecording
        {
            get
            {
                return m_IsRecording;
            }
            set
            {
                m_IsRecording = value;
                Update("IsRecording");
            }
        }
        public RecordStatuss RecordStatus 
        {
            get {
                return m_RecordStatus;
            }
            set {
                m_RecordStatus = value;
                Update("RecordStatus");
            }
        }

        
        public string Record
        {
            get
            {
                return m_Record;
            }
            set
            {
                m_Record = value;
                BuildURL();
                Update("Record");
            }
        }

        public bool IsAudio
        {
            get
            {
                return m_IsAudio;
            }
            set
            {
                m_IsAudio = value;
                Update("IsAudio");
            }
        }

        public string URL
        {
            get
            {
                return m_URL;
            }
            set
            {
                m_URL = value;
                Update("URL");
            }
        }

        public bool IsAlreadyAddRecord
        {
            get {
                return m_IsAlreadyAddRecord;
            }
            set {
                m_IsAlreadyAddRecord = value;
                Update("IsAlreadyAddRecord");
            }
        }

        //是否為事件拍照，比如說  motion detection 與 trigger 事件
        public bool IsEventSnapshot
        {
            get {
                return m_IsEventSnapshot;
            }
            set {
                m_IsEventSnapshot = value;
                Update("IsEventSnapshot");
            }
        }

        //錄影配方，包含了解析度、錄影時間與週期
        public RecordRecipeData RecordRecipe
        {
            get
            {
                return m_RecordRecipe;
            }
            set
            {
                m_RecordRecipe = value;
                Update("RecordRecipe");
            }
        }

        public int Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
                Update("Channel");
            }
        }

        public DateTime LastRecordTime
        {
            get
            {
                return m_LastRecordTime;
            }
            set
            {
                m_LastRecordTime = value;
                Update("LastRecordTime");
            }
        }

        public EdgeStatuss EdgeStatus
        {
            get
            {
                return m_EdgeStatus;
            }
            set
            {
                m_EdgeStatus = value;
                Update("EdgeStatus");
            }
        }

        public Double EdgePrecent
        {
            get
            {
                return m_EdgePrecent;
            }
            set
            {
                m_EdgePrecent = value;
                Update("EdgePrecent");
            }
        }

        public string RecordErrInfo
        {
            get
            {
                return m_RecordErrInfo;
            }
            set
            {
                m_RecordErrInfo = value;
                Update("RecordErrInfo");
            }
        }

        /// <summary>
        /// Only the channel, the recipe (through Equals) and the event-snapshot flag take part.
        /// Record, URL and the status fields do not, so two streams with different paths can
        /// compare equal.
        /// </summary>
        public static bool Compare(CameraStreamData src, CameraStreamData dst)
        {
            bool bret = true;
            if (src.m_Channel != dst.m_Channel)
                bret = false;
            else if (!src.m_RecordRecipe.Equals(dst.m_RecordRecipe))
                bret = false;
            else if (src.m_IsEventSnapshot != dst.m_IsEventSnapshot)
                bret = false;

            return bret;
        }

        /// <summary>
        /// The destination comes first. Setting Record on dst runs BuildURL with dst's own parent,
        /// so dst.Camera_Parent must be set, and the URL uses dst's camera address.
        /// </summary>
        public static void Copy(CameraStreamData dst, CameraStreamData src)
        {
            dst.Channel = src.Channel;
            dst.RecordRecipe = src.RecordRecipe;
            dst.Record = src.Record;
            dst.IsEventSnapshot = src.IsEventSnapshot;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


    }
}
