using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelviMex.Define
{
    /// <summary>
    /// 送至 Parser 的 Event Data
    /// </summary>
    public class CQEventData
    {
        /// <summary>
        /// 設備類型
        /// </summary>
        public string device_type { get; set; }
        /// <summary>
        /// 以 DB 給的 DeviceID 為主
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// 回報位置
        /// </summary>
        public string device_uri { get; set; }
        /// <summary>
        /// Unlike its neighbours, this flag has no summary, so its meaning rests only on what
        /// readers of this data do with it. When a sender leaves it out, Newtonsoft.Json keeps the
        /// default value, so it reads as false. The same holds for islog and for the int fields,
        /// which read as zero. The DateTime fields read as DateTime.MinValue, which a consumer
        /// cannot tell apart from a real value. None of the properties carry JsonProperty
        /// attributes, so the JSON keys are the property names exactly as written, mixed case
        /// included. Renaming any property therefore changes the wire format.
        /// </summary>
        public bool need_release { get; set; }
        /// <summary>
        /// 事件類型
        /// </summary>
        public string event_type { get; set; }
        /// <summary>
        /// 事件子類型
        /// </summary>
        public string event_sub_type { get; set; }
        /// <summary>
        /// 事件等級
        /// </summary>
        public int event_level { get; set; }
        /// <summary>
        /// 事件時限
        /// </summary>
        public int event_timeout { get; set; }
        /// <summary>
        /// 設備狀態
        /// </summary>
        public string device_status { get; set; }
        /// <summary>
        /// 卡號
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 事件詳述
        /// </summary>
        public string event_detail { get; set; }
        /// <summary>
        /// 用於紀錄 Data 收到(Write 當下)是否開啟 Log 功能
        /// </summary>
        public bool islog { get; set; }
        /// <summary>
        /// 設備本地時間
        /// </summary>
        public DateTime device_time { get; set; }
        /// <summary>
        /// Database 本地時間
        /// </summary>
        public DateTime db_time { get; set; }
        /// <summary>
        /// Row ID
        /// </summary>
        public int RowID { get; set; }
    }

    /// <summary>
    /// 送至 Parser 的 Command Playback Data
    /// </summary>
    public class CQRequest
    {
        /// <summary>
        /// 錄影主機帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 錄影主機密碼
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 錄影主機IP或DDNS
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 錄影主機Port
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 頻道編號
        /// </summary>
        public int Channel { get; set; }
        /// <summary>
        /// 錄影回放方式
        /// </summary>
        public string Mode { get; set; }
        /// <summary>
        /// 設備MAC地址
        /// </summary>
        public string MAC { get; set; }
        /// <summary>
        /// 事件回放時間
        /// </summary>
        public DateTime EventPlayback_Time { get; set; }
        /// <summary>
        /// 事件回放播放秒數
        /// </summary>
        public int EventPlayback_Duration { get; set; }
        /// <summary>
        /// 窗口操作(切換/放大)
        /// </summary>
        public string Action { get; set; }
        /// <summary>
        /// ActionValue
        /// </summary>
        public string ActionValue { get; set; }
        /// <summary>
        /// 事件播放時間(系統時間)
        /// </summary>
        public DateTime BAEvent_Time { get; set; }
        /// <summary>
        /// 事件播放時，是否要顯示事件圖
        /// </summary>
        public bool BAEvent_Snapshot { get; set; }
        /// <summary>
        /// 事件播放原因
        /// </summary>
        public string BAEvent_Reason { get; set; }
        /// <summary>
        /// 時間參數設定
        /// </summary>
        public DateTime Datetime { get; set; }
        /// <summary>
        /// 影片播放時間，從指定時間後開始播放影片的秒數。
        /// </summary>
        public int Playtime { get; set; }
        /// <summary>
        /// 影片開始時間 DD/MM/YYYY HH:mm:ss
        /// </summary>
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// 影片結束時間 DD/MM/YYYY HH:mm:ss 
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// 搜尋的Log內容
        /// </summary>
        public string Value { get; set; }
    }
}
