/*
 * Describes the XML of the SearchRecordByDay reply: a SearchRecordResult root with Datas/Data
 * entries, each carrying a Key attribute and Records/Record children with Begin and End
 * attributes. The constructors create empty lists, so a reply without those elements still gives
 * empty lists rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QRecordService.Define
{
    /// <summary>
    /// The reply of /QRecordService/SearchRecordByDay: the recorded ranges of the day, per key.
    /// </summary>
    [XmlRoot("SearchRecordResult")]
    public class CQSearchRecordResult
    {
        public CQSearchRecordResult()
        {
            Datas = new List<CQSearchRecordData>();
        }

        [XmlArray("Datas")]
        [XmlArrayItem("Data")]
        public List<CQSearchRecordData> Datas { get; set; }
    }

    public class CQSearchRecordData
    {
        public CQSearchRecordData()
        {
            Records = new List<CQRecordRange>();
        }

        [XmlAttribute("Key")]
        public int Key { get; set; }

        [XmlArray("Records")]
        [XmlArrayItem("Record")]
        public List<CQRecordRange> Records { get; set; }
    }

    public class CQRecordRange
    {
        [XmlAttribute("Begin")]
        public DateTime Begin { get; set; }

        [XmlAttribute("End")]
        public DateTime End { get; set; }
    }
}
