using System.Xml.Serialization;

namespace QRecordService.Define
{
    /// <summary>
    /// A device the record service records, as /QRecordService/GetDeviceList lists it.
    /// </summary>
    [XmlType("RecordDevice")]
    public class CQRecordDevice
    {
        [XmlAttribute("ID")]
        public int ID { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("IP")]
        public string IP { get; set; }

        [XmlAttribute("Port")]
        public int Port { get; set; }
    }
}
