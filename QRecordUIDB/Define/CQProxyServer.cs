/*
 * XML-mapped proxy settings. CQProxyServer is the root element and holds an enable flag and a list
 * of proxy entries. Each entry carries device and address attributes plus a list of sub-entries
 * with their own attribute set. CQFos_Source is a separate bindable record in which only Check
 * raises PropertyChanged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QRecordUIDB.Define
{
    [XmlRoot("ProxyServer")]
    public class CQProxyServer
    {
        public bool IsEnable { get; set; }
        /// <summary>
        /// Serialized as a Proxys element that wraps one Proxy element per entry; a newly
        /// constructed CQProxyServer leaves this list null.
        /// </summary>
        [XmlArray("Proxys"), XmlArrayItem("Proxy")]
        public List<CQProxyServerData> Proxys { get; set; }
    }
    public class CQProxyServerData_Sub
    {
        [XmlAttribute("Stuffix")]
        public string Stuffix { get; set; }
        [XmlAttribute("Account")]
        public string Account { get; set; }
        [XmlAttribute("Password")]
        public string Password { get; set; }
        [XmlAttribute("Resolution")]
        public int Resolution { get; set; }
    }
    public class CQProxyServerData
    {
        /// <summary>
        /// Marked XmlIgnore, so it is neither written nor read and is 0 on any entry produced by
        /// deserialization.
        /// </summary>
        [XmlIgnore]
        public int Key { get; set; }
        [XmlAttribute("DeviceID")]
        public int DeviceID { get; set; }
        [XmlAttribute("IP")]
        public string IP { get; set; }
        [XmlAttribute("Port")]
        public int Port { get; set; }
        [XmlArray("Subs"),XmlArrayItem("Sub")]
        public List<CQProxyServerData_Sub> Subs { get; set; }
        /// <summary>
        /// Starts Subs empty so callers can add sub-entries without a null check.
        /// </summary>
        public CQProxyServerData()
        {
            Subs = new List<CQProxyServerData_Sub>();
        }
    }
    public class CQFos_Source: System.ComponentModel.INotifyPropertyChanged
    {
        private QRecordUIDB.FOS.CQFOS_Check m_Check;
        public int RowID { get; set; }
        public string Name { get; set; }
        public string SourceIP { get; set; }
        public int SourcePort { get; set; }
        public string Fos_RAW { get; set; }
        public string SaveDir { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<CameraData> Cameras { get; set; }

        /// <summary>
        /// The only notifying property here; RowID, Name and the other auto-properties change
        /// silently.
        /// </summary>
        public QRecordUIDB.FOS.CQFOS_Check Check { get { return m_Check; } set { m_Check = value;Update("Check"); } }
        public CQFos_Source()
        {
            // Created once here; replacing the collection through its setter raises no
            // PropertyChanged.
            Cameras = new System.Collections.ObjectModel.ObservableCollection<CameraData>();
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
