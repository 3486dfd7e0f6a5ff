/*
 * Defines the XML command a playback client sends: an ID pair, a command type, a direction, a seek
 * point, GOP settings and a list of time ranges to play. XmlSerializer writes the scalar values as
 * attributes of the PlayBackCommand root. Each range carries its file as a Base64 ID plus begin
 * and end text. Extra fields on a range are marked XmlIgnore, so only the constructor with
 * arguments fills them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace QRecordService.HTTP
{
    [XmlRoot("PlayBackCommand")]
    public class CQPlayBackCommand
    {
        /// <summary>
        /// The ranges list starts empty rather than null so callers can add to it at once. GOPCount
        /// defaults to 1, and a deserialized command keeps that value when the attribute is absent.
        /// </summary>
        public CQPlayBackCommand()
        {
            PlaybackRanges = new List<CQPlaybackRange>();
            GOPCount = 1;
        }

        [XmlAttribute("ID")]
        public int ID { get; set; }

        [XmlAttribute("SubID")]
        public int SubID { get; set; }

        [XmlAttribute("CommandType")]
        public CommandTypes CommandType { get; set; }

        [XmlAttribute("Orientation")]
        public Orientations Orientation { get; set; }

        [XmlAttribute("SeekTime")]
        public string SeekTime { get; set; }

        /// <summary>
        /// Serializes as a PlaybackRanges element holding one Range element per entry.
        /// </summary>
        [XmlArray("PlaybackRanges")]
        [XmlArrayItem("Range")]
        public List<CQPlaybackRange> PlaybackRanges { get; set; }

        [XmlAttribute("IsClientVideoEnd")]
        public bool IsClientVideoEnd { get; set; }

        [XmlAttribute("IsOnlyKeyFrame")]
        public bool IsOnlyKeyFrame { get; set; }

        [XmlAttribute("GOPCount")]
        public int GOPCount { get; set; }

        /// <summary>
        /// XmlSerializer writes these enum values by name, so renaming a member changes the wire
        /// format.
        /// </summary>
        public enum CommandTypes { FirstOpen, Suspend, Resume, Seek, AddPlaybackRanges };
        public enum Orientations { Forward, Rewind };
    }

    [XmlRoot("PlaybackRange")]
    public class CQPlaybackRange
    {
        public CQPlaybackRange()
        {

        }
        /// <summary>
        /// The ID is taken as Base64 of the UTF-8 file name and decoded into FileName. Text that is
        /// not valid Base64 makes Convert.FromBase64String throw. Begin and End use invariant
        /// culture with milliseconds, so 14:05:09.5 is written as "14:05:09.500".
        /// </summary>
        public CQPlaybackRange(string id,DateTime begin,DateTime end)
        {
            ID = id;
            if (!String.IsNullOrEmpty(ID))
            {
                FileName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ID));
            }
            BeginDateTime = begin;
            EndDateTime = end;
            Begin = begin.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);
            End = end.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo);
        }
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("Begin")]
        public string Begin { get; set; }

        [XmlAttribute("End")]
        public string End { get; set; }

        /// <summary>
        /// Ignored members are not read back during deserialization and keep their defaults:
        /// MinValue, null or false.
        /// </summary>
        [XmlIgnore]    
        public DateTime BeginDateTime { get; set; }

        [XmlIgnore]
        public DateTime EndDateTime { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        [XmlIgnore]
        public Boolean IsRecording { get; set; }

        /// <summary>
        /// Empty strings are skipped, and MinValue dates are treated as unset. The DateTime values
        /// are printed without milliseconds.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("File: " + FileName);
            if (!String.IsNullOrEmpty(Begin))
            {
                sb.Append(" Begin: " + Begin);
            }
            if (!String.IsNullOrEmpty(End))
            {
                sb.Append(" End: " + End);
            }
            if (!String.IsNullOrEmpty(ID))
            {
                sb.Append(" ID: " + ID);
            }
            if (BeginDateTime != DateTime.MinValue)
            {
                sb.Append(" BeginDateTime: " + BeginDateTime.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
            }
            if (EndDateTime != DateTime.MinValue)
            {
                sb.Append(" EndDateTime: " + EndDateTime.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
            }
            sb.Append(" IsRecording: " + IsRecording.ToString());
            return sb.ToString();
        }
    }
}
