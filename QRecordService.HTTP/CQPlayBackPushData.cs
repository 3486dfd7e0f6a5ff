/*
 * Defines the XML payload the service pushes during playback: a status message plus a list of
 * media samples. The message reports an outcome code, free text and the playback direction. The
 * video sample type carries codec, keyframe, timing and GOP details as attributes, plus the raw
 * bytes.
 */
using QMediaFile;
using QRecordService.Define;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using QCommon;
using QRecordUIDB.Define;

namespace QRecordService.HTTP
{
    [XmlRoot("PlayBackPushData1")]
    public class CQPlayBackPushData 
    {        
        /// <summary>
        /// Only Message is created here, so MediaDatas stays null until it is assigned.
        /// </summary>
        public CQPlayBackPushData()
        {
            Message = new CQPlayBackMessgae();
        }
        public CQPlayBackMessgae Message { get; set; }

        [XmlArray("MediaDatas")]
        [XmlArrayItem("MediaData")]
        public List<CQPlaybackMediaData> MediaDatas { get; set; }
    }

    public class CQPlaybackPushData_Video
    {
        [XmlAttribute("Codec")]
        public String Codec { get; set; }

        [XmlAttribute("Keyframe")]
        public Boolean KeyFrame { get; set; }

        [XmlAttribute("Duration")]
        public int Duration { get; set; }

        [XmlAttribute("GOPCount")]
        public int GOPCount { get; set; }

        [XmlAttribute("GOPDuration")]
        public int GOPDuration { get; set; }

        [XmlAttribute("Time")]
        public string Time { get; set; }

        [XmlAttribute("Time1")]
        public string Time1 { get; set; }

        [XmlAttribute("IsSeekCompelete")]
        public Boolean IsSeekCompelete { get; set; }

        [XmlAttribute("IsVideoEnd")]
        public Boolean IsVideoEnd { get; set; }

        /// <summary>
        /// hexBinary writes the bytes as hexadecimal text in a child element instead of Base64.
        /// </summary>
        [XmlElement(DataType = "hexBinary")]
        public byte[] Raw { get; set; }

        [XmlAttribute("SampleType")]
        public int SampleType { get; set; }

        /// <summary>
        /// The log line reports Raw only by its length, not its contents.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Duration:{0} Key:{1} Time:{2} Codec:{3} RawSize:{4}",Duration,KeyFrame,Time,Codec,Raw.Length);
        }
    }
  
    [XmlRoot("PlayBackMessgae")]
    public class CQPlayBackMessgae 
    {
        /// <summary>
        /// ID is stored as an int, so these values are compared by casting, with OK as 1 and
        /// NoRecord as 2.
        /// </summary>
        public enum MessageIDs { OK = 1, NoRecord = 2 };
        [XmlAttribute("ID")]
        public int ID { get; set; }

        [XmlAttribute("Info")]
        public string Info { get; set; }

        /// <summary>
        /// Reuses the command's direction enum, so a reply can state the same Forward or Rewind
        /// value that was requested.
        /// </summary>
        [XmlAttribute("Orientation")]
        public CQPlayBackCommand.Orientations Orientation { get; set; }
    }
}
