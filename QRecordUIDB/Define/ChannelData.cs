/*
 * Models a camera for binding and storage: its IP data, its recording streams, a snapshot kept as
 * raw bytes in SnapshotRaw and decoded lazily into Snapshot, and optional cached device info. The
 * copy constructor builds new stream, IP, FOS and cache objects and copies the snapshot bytes.
 * Compare checks settings, cache, snapshot bytes and streams in that order. Copy pushes settings
 * into an existing camera without touching its stream list. The folder properties build recording
 * and database paths from SaveDir, the application base directory and IPData.Key.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace QRecordUIDB.Define
{
    public class CQEagleEyesDeviceData
    {
        public int Channel { get; set; }

        public IPDevice IPData { get; set; }

        public string SourceURL_H { get; set; }

        public string SourceURL_L { get; set; }

        public CQEagleEyesDeviceData():base() {
            IPData = new IPDevice();
        }

        /// <summary>
        /// Reports only the low-stream URL.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SourceURL_L:{0}", SourceURL_L);
        }
    }

    public class CQFOS_CameraData 
    {
        public CQFOS_CameraData(){ }

        /// <summary>
        /// DeviceID is not carried over and stays 0 in the copy.
        /// </summary>
        public CQFOS_CameraData(CQFOS_CameraData data) {
            Source_ID = data.Source_ID;
            RecordInfo_ID = data.RecordInfo_ID;
            RecordStream_ID = data.RecordStream_ID;
            RecordStream_Scaled_ID = data.RecordStream_Scaled_ID;
        }

        public int DeviceID { get; set; }
        public int Source_ID { get; set; }
        public int RecordInfo_ID { get; set; }
        public int RecordStream_ID { get; set; }
        public int RecordStream_Scaled_ID { get; set; }
    }

    public class CameraData : INotifyPropertyChanged
    {
        /// <summary>
        /// 是否更新到Add Record
        /// </summary>
        public bool IsAddReocrd { get; set; }

        public CQFOS_CameraData FOS_CameraData { get; set; }

        /// <summary>
        /// IP 資訊
        /// </summary>
        public IPDevice IPData { get; set; }

        /// <summary>
        /// 這是被參考時，用來當作目錄參考使用的
        /// </summary>
        string m_DB_TotalFloder = "RecordData";    

        bool m_IsRecording;
        bool m_IsSelect;
        ImageSource m_Snapshot;
        string m_SaveDir;
        bool m_IsManualRemove;
        bool m_IsAlreadyAddRecord;
        int m_ForwardPort;
        bool m_IsEdgeRecord;
    
        //攝影機底下的 batch list
        public ObservableCollection<CameraStreamData> Streams { get; set; }

        int m_Channel;

        /// <summary>
        /// GB、ONVIF、藍天解碼模式的解碼暫存
        /// </summary>
        public QRecordUIDB.Define.Cache.CQCameraInfoCache CameraInfoCache {get; set; }

        /// <summary>
        /// IPData starts null, so DB_TotalFloder, RecordFolder, Compare and Copy need it assigned
        /// before use. SaveDir defaults to "C:\", which ends with the backslash that RecordFolder
        /// relies on. SnapshotRaw starts empty, so Snapshot reads as null until bytes are written.
        /// </summary>
        public CameraData()
        {
            Streams = new System.Collections.ObjectModel.ObservableCollection<CameraStreamData>();
            IPData = null;
            m_SaveDir = "C:\\";

            CameraInfoCache = null;
            
            SnapshotRaw = new System.IO.MemoryStream();

        }
       
        /// <summary>
        /// The manual result is used directly as IPData, and its DeviceName becomes the Name.
        /// </summary>
        public CameraData(ManualResult data)
            : this() {
                IPData = data;
                IPData.Name = data.DeviceName;
        }

        /// <summary>
        /// The scan result is used as IPData and gets fixed company and name text plus its own
        /// Type.
        /// </summary>
        public CameraData(ScanResultData data)
            : this()
        {
            IPData = data;
            IPData.Company = "MELBETRA";
            IPData.Name = "Unknow";
            IPData.Type = data.Type;

            if(CameraInfoCache != null)
                CameraInfoCache.CameraTypeName = data.Type;
            
        }

        /// <summary>
        /// Streams are copied one by one with the stream copy constructor, and each copy keeps the
        /// source stream's Camera_Parent. The decoded snapshot object is shared with the source.
        /// The raw bytes are written into this camera's own SnapshotRaw, and WriteTo copies the
        /// whole buffer regardless of the source's Position.
        /// </summary>
        public CameraData(CameraData data) : this()
        {
            foreach (var d in data.Streams)
                Streams.Add(new CameraStreamData(d));
            
            IPData = new IPDevice(data.IPData);
            if (data.FOS_CameraData != null)
                FOS_CameraData = new CQFOS_CameraData(data.FOS_CameraData);
            
            m_Channel = data.m_Channel;

            m_ForwardPort = data.m_ForwardPort;
            m_Snapshot = data.m_Snapshot;
            m_SaveDir = data.m_SaveDir;
            m_IsEdgeRecord = data.m_IsEdgeRecord;

            data.SnapshotRaw.WriteTo(SnapshotRaw);

            if (data.CameraInfoCache != null)
                CameraInfoCache = new Cache.CQCameraInfoCache(data.CameraInfoCache);
            
        }

        //http://www.devproconnections.com/internet/how-serialize-internet-images-c-create-resizable-cached-images
        public static System.Windows.Media.Imaging.BitmapImage BuildSnapshot(System.IO.MemoryStream data)
        {
            BitmapImage ret = null;
            // An empty stream returns null without any attempt to decode.
            if (data.Length > 0)
            {
                // Rewinds the stream because writers leave the position at the end, where decoding
                // would find no data.
                data.Position = 0;

                try
                {
                    ret = new BitmapImage();
                    ret.BeginInit();
                    ret.StreamSource = data;
                    ret.EndInit();
                }
                catch (Exception e) {
                    // A decode failure is logged and becomes null, so a corrupt snapshot shows as
                    // no image instead of throwing.
                    QCommon.Log.ErrorLog.WriteErrorLog(e, "BuildSnapshot");
                    ret = null;
                }
            }

            return ret;
        }

        public static bool Compare(CameraData src, CameraData dst)
        {
            // A null cache on both sides counts as equal, and a null on only one side counts as
            // different. Snapshots are compared by byte content through ToArray, which copies the
            // whole buffer regardless of Position. Streams must match in count and in order, each
            // checked by CameraStreamData.Compare. IsSelect, IsRecording and the other status
            // flags are not compared.
            bool bret = true;
            if (!IPDevice.Compare(src.IPData, dst.IPData))
                bret = false;
            else if (src.m_Channel != dst.m_Channel)
                bret = false;
            else if (src.m_ForwardPort != dst.m_ForwardPort)
                bret = false;
            else if (src.m_SaveDir != dst.m_SaveDir)
                bret = false;
            else if (src.m_IsEdgeRecord != dst.m_IsEdgeRecord)
                bret = false;

            if (bret) {
                if (src.CameraInfoCache != null || dst.CameraInfoCache != null)
                {
                    if (src.CameraInfoCache == null && dst.CameraInfoCache != null)
                        bret = false;
                    else if (src.CameraInfoCache != null && dst.CameraInfoCache == null)
                        bret = false;
                    else {
                        bret = QRecordUIDB.Define.Cache.CQCameraInfoCache.Compare(src.CameraInfoCache, dst.CameraInfoCache);
                        
                    }

                }
            }
                

            if (bret)
            {
                if (src.SnapshotRaw.Length != dst.SnapshotRaw.Length)
                    bret = false;
                else {
                    var src_data = src.SnapshotRaw.ToArray();
                    var dsg_data = dst.SnapshotRaw.ToArray();
                    bret = src_data.SequenceEqual(dsg_data);
                }
            }

            if (bret)
            {
                if (src.Streams.Count != dst.Streams.Count)
                    bret = false;
                else
                {
                    for (int i = 0; i < src.Streams.Count; i++)
                    {
                        if (!CameraStreamData.Compare(src.Streams[i], dst.Streams[i]))
                        {
                            bret = false;
                            break;
                        }
                            
                    }
                }
            }

            return bret;
        }

        /// <summary>
        /// The destination comes first. The snapshot buffer is emptied with Position 0 and
        /// SetLength(0) before writing, so shorter new bytes leave no leftover tail. Snapshot is
        /// then set to null so that its getter decodes the new bytes on the next read. The stream
        /// list is not copied, and a null source cache leaves the destination's cache as it was.
        /// </summary>
        public static void Copy(CameraData dst, CameraData src)
        {
            QRecordUIDB.Define.IPDevice.Copy(dst.IPData, src.IPData);
            dst.SaveDir = src.SaveDir;
            dst.IsEdgeRecord = src.IsEdgeRecord;
            dst.ForwardPort = src.ForwardPort;
            dst.SnapshotRaw.Position = 0;
            dst.SnapshotRaw.SetLength(0);
            src.SnapshotRaw.Position = 0;
            src.SnapshotRaw.WriteTo(dst.SnapshotRaw);
            dst.Snapshot = null;

            dst.Channel = src.Channel;

            if (src.CameraInfoCache != null) {
                if (dst.CameraInfoCache == null)
                    dst.CameraInfoCache = new Cache.CQCameraInfoCache(src.CameraInfoCache);
                else
                {
                    Cache.CQCameraInfoCache.Copy(dst.CameraInfoCache, src.CameraInfoCache);
                }
            }
        }

        /// <summary>
        /// 這是螢幕錄影檔的參考目錄，當使用者按下錄影與 Timer 到時啟動錄影時，就建立新檔案到這個目錄上
        /// </summary>
        public string DB_TotalFloder
        {
            get {
                // The setter changes only the folder-name segment, so the getter never returns the
                // value that was set. Example: with ApplicationBase "D:\App\" and IPData.Key 7,
                // the path is D:\App\RecordData\7\. When FOS_CameraData has Source_ID 3, it is
                // D:\App\RecordData\3\7\.
                string ret = 
                    string.Format(@"{0}{1}\{2}\", AppDomain.CurrentDomain.SetupInformation.ApplicationBase, m_DB_TotalFloder, IPData.Key );
                if(FOS_CameraData != null)
                    ret = string.Format(@"{0}{1}\{2}\{3}\", AppDomain.CurrentDomain.SetupInformation.ApplicationBase, m_DB_TotalFloder, FOS_CameraData.Source_ID, IPData.Key);
                
                return ret;
            }
            set {
                m_DB_TotalFloder = value;
            }
        }


        /// <summary>
        /// 播放清單，當影片錄影檔之後，會更新到此資料庫
        /// </summary>
        public string DB_PlayFileManager
        {
            get
            {
                // Relies on DB_TotalFloder ending in a backslash, giving for example
                // D:\App\RecordData\7\PlayFileManger.db.
                return DB_TotalFloder + "PlayFileManger.db";
            }
        }

        /// <summary>
        /// 真正錄影路徑+IP
        /// </summary>
        public string RecordFolder
        {
            get {
                // SaveDir must end with a separator. With "C:\" and IPData.Key 7, the result is
                // C:\7\.
                return string.Format("{0}{1}\\", m_SaveDir, IPData.Key);
            }
        }

        /// <summary>
        /// 當 HTTP 事件產生時，主程式利用此 ip port 發送事件到此裝置
        /// 注意： port > 10000 才使用
        /// </summary>
        public int ForwardPort
        {
            get
            {
                return m_ForwardPort;
            }
            set
            {
                m_ForwardPort = value;
                Update("ForwardPort");
            }
        }

        /// <summary>
        /// 是否要手動移除，當使用者做了移除能知道是使用者自動移除的
        /// </summary>
        public bool IsManualRemove
        {
            get
            {
                return m_IsManualRemove;
            }
            set
            {
                m_IsManualRemove = value;
                Update("IsManualRemove");
            }
        }

        public bool IsSelect
        {
            get
            {
                return m_IsSelect;
            }
            set
            {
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

        public bool IsAlreadyAddRecord
        {
            get
            {
                return m_IsAlreadyAddRecord;
            }
            set
            {
                m_IsAlreadyAddRecord = value;
                Update("IsAlreadyAddRecord");
            }
        }

        /// <summary>
        /// 螢幕框
        /// </summary>
        public ImageSource Snapshot
        {
            get {
                // Decoded lazily from SnapshotRaw on first read. If the bytes are empty or fail to
                // decode, the field stays null and decoding is tried again on the next read.
                if (m_Snapshot == null)
                    m_Snapshot = BuildSnapshot(SnapshotRaw);
                return m_Snapshot;
            }
            set {
                m_Snapshot = value;
                Update("Snapshot");
            }
        }

        /// <summary>
        /// Compare and Copy use these bytes rather than the decoded image. After replacing them,
        /// set Snapshot to null so the image is rebuilt.
        /// </summary>
        public System.IO.MemoryStream SnapshotRaw { get; set; }
        

        public string SaveDir
        {
            get
            {
                return m_SaveDir;
            }
            set
            {
                m_SaveDir = value;
                Update("SaveDir");
            }
        }

        public bool IsEdgeRecord
        {
            get
            {
                return m_IsEdgeRecord;
            }
            set
            {
                m_IsEdgeRecord = value;
                Update("IsEdgeRecord");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Update(string name)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
