/*
 * Holds the state of one opened playback stream on top of the copied device fields: its play
 * state, direction and error, the timeline it drives and the range it plays. The constructor
 * copies the device, then derives the thumbnail and download folders from that device's ID and
 * channel. Search dates are added from any thread under a lock and read back as a snapshot array,
 * so readers never enumerate the live list. BeginTime and EndTime turn the range into the
 * space-separated form the device takes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MultiPlayBackCommon.Define;
using MultiPlayBack.UIData;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// One opened stream: the device it plays, its timeline, its state and the range it plays.
    /// A new stream starts Closed and Forward, so the first Play opens it.
    /// </summary>
    public class PlaybackData : IPDevice
    {
        public enum Types
        {
            CGI,
            CGI_Record,
            Download
        }

        public enum Statess
        {
            Open,
            Opening,
            Play,
            Pause,
            Closed,
            Error
        }

        public enum PlayDirections
        {
            Forward,
            Rewind,
            Slow
        }

        public enum Errors
        {
            None,
            NoRecordData,
            PlaybackFail
        }

        public enum OCX_PlaySates
        {
            STOP,
            PLAY
        }

        private List<DateTime> m_SearchedList = new List<DateTime>();

        public PlaybackData(IPDevice data)
            : base(data)
        {
            // Closed must be set here: Open is the enum's first value, so a fresh stream would
            // otherwise read as already open.
            CGIState = Statess.Closed;
            PlayDirection = PlayDirections.Forward;
            Error = Errors.None;
            Thumbnails = new Dictionary<DateTime, string>();
            // Built once from the copied values, e.g. DeviceID 3 and channel 1 give
            // "Multiback\3_1\Thumbnail\"; later changes to DeviceID or Channel do not move it.
            ThumbnailPath = String.Format("Multiback\\{0}_{1}\\Thumbnail\\", DeviceID, Channel);
            DownloadOpenSavePath = String.Format("Multiback\\{0}_{1}\\Download", DeviceID, Channel);
        }

        public Types Type { get; set; }

        public Statess CGIState { get; set; }

        public PlayDirections PlayDirection { get; set; }

        public Errors Error { get; set; }

        public OCX_PlaySates OCX_PlaySate { get; set; }

        public TimelineControl Timeline { get; set; }

        public IPDeviceItem Item { get; set; }

        public MultiPlayBackUIData.SelectModes PlaybackMode { get; set; }

        public int uID { get; set; }

        public int PayLoad { get; set; }

        public int DataLoad { get; set; }

        public Dictionary<DateTime, string> Thumbnails { get; set; }

        public string ThumbnailPath { get; set; }

        public string DownloadOpenSavePath { get; set; }

        public DateTime Begin { get; set; }

        public DateTime End { get; set; }

        public DateTime NVRLastTime { get; set; }

        public bool IsNVRLastTime { get; set; }

        public IEnumerable<DateTime> SearchedList
        {
            // Returns a copy taken under the same lock as AddSearchDate, so callers can enumerate
            // it while workers keep adding.
            get { lock (m_SearchedList) { return m_SearchedList.ToArray(); } }
        }

        public void AddSearchDate(DateTime date)
        {
            lock (m_SearchedList)
            {
                m_SearchedList.Add(date);
            }
        }

        /// <summary>
        /// Begin as the device CGI takes it, e.g. "2024 01 02 03 04 05".
        /// </summary>
        public string BeginTime()
        {
            // InvariantInfo keeps the digits and separators fixed whatever the user's culture.
            return Begin.ToString("yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo);
        }

        public string EndTime()
        {
            return End.ToString("yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo);
        }

        public override string ToString()
        {
            return String.Format("{0} {1}:{2} ch{3} uID:{4} {5}", DeviceName, IP, Port, Channel, uID, CGIState);
        }
    }
}
