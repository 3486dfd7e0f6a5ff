/*
 * Describes one device channel: identity, address, login, channel mapping, model, type, a second
 * record address and two permission flags. Each property is backed by a protected field and raises
 * PropertyChanged with its own name when set. The copy constructor reads the source's fields
 * directly. The list, export and stream types here all build from it, so each starts from one
 * device's values.
 */
using System;
namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// A device channel as MultiPlayBack lists it: the stream source read from avmediaserver, its
    /// group type, and the user's playback and backup permission. Every setter raises PropertyChanged.
    /// </summary>
    public class IPDevice : System.ComponentModel.INotifyPropertyChanged
    {
        public enum DeviceTypes
        {
            /// <summary>
            /// NVR is the first value, so a device built with the empty constructor has type NVR.
            /// </summary>
            NVR,
            DVR,
            CameraStorage,
            Unknow,
            MELBETRA,
            EEC2002,
            Record
        }

        /// <summary>
        /// Defaults: numbers 0, strings null, no permission, type NVR.
        /// </summary>
        public IPDevice()
        {
        }
        /// <summary>
        /// Writes fields directly, so no PropertyChanged is raised.
        /// </summary>
        public IPDevice(IPDevice data)
        {
            // A null source throws here. Handlers attached to the source are not carried over,
            // since only fields are copied and the new object's event starts empty.
            m_DeviceID = data.m_DeviceID;
            m_GroupID = data.m_GroupID;
            m_MappingCH = data.m_MappingCH;
            m_DeviceName = data.m_DeviceName;
            m_IP = data.m_IP;
            m_Port = data.m_Port;
            m_Account = data.m_Account;
            m_Password = data.m_Password;
            m_Channel = data.m_Channel;
            m_ModelName = data.m_ModelName;
            m_DeviceType = data.m_DeviceType;
            m_Record_IP = data.m_Record_IP;
            m_Record_Port = data.m_Record_Port;
            // Permissions travel with the copy, so a derived item keeps the source's playback and
            // backup rights.
            m_CanPlayback = data.m_CanPlayback;
            m_CanBackup = data.m_CanBackup;
        }

        /// <summary>
        /// Each field is protected so derived types and the copy constructor can set it without
        /// raising PropertyChanged.
        /// </summary>
        protected int m_DeviceID;
        public int DeviceID { get { return m_DeviceID; } set { m_DeviceID = value; Update("DeviceID"); } }

        protected int m_GroupID;
        public int GroupID { get { return m_GroupID; } set { m_GroupID = value; Update("GroupID"); } }

        protected int m_MappingCH;
        public int MappingCH { get { return m_MappingCH; } set { m_MappingCH = value; Update("MappingCH"); } }

        protected string m_DeviceName;
        public string DeviceName { get { return m_DeviceName; } set { m_DeviceName = value; Update("DeviceName"); } }

        protected string m_IP;
        public string IP { get { return m_IP; } set { m_IP = value; Update("IP"); } }

        protected int m_Port;
        public int Port { get { return m_Port; } set { m_Port = value; Update("Port"); } }

        protected string m_Account;
        public string Account { get { return m_Account; } set { m_Account = value; Update("Account"); } }

        protected string m_Password;
        public string Password { get { return m_Password; } set { m_Password = value; Update("Password"); } }

        protected int m_Channel;
        public int Channel { get { return m_Channel; } set { m_Channel = value; Update("Channel"); } }

        protected string m_ModelName;
        public string ModelName { get { return m_ModelName; } set { m_ModelName = value; Update("ModelName"); } }

        protected DeviceTypes m_DeviceType;
        public DeviceTypes DeviceType { get { return m_DeviceType; } set { m_DeviceType = value; Update("DeviceType"); } }

        protected string m_Record_IP;
        public string Record_IP { get { return m_Record_IP; } set { m_Record_IP = value; Update("Record_IP"); } }

        protected int m_Record_Port;
        public int Record_Port { get { return m_Record_Port; } set { m_Record_Port = value; Update("Record_Port"); } }

        protected bool m_CanPlayback;
        public bool CanPlayback { get { return m_CanPlayback; } set { m_CanPlayback = value; Update("CanPlayback"); } }

        protected bool m_CanBackup;
        public bool CanBackup { get { return m_CanBackup; } set { m_CanBackup = value; Update("CanBackup"); } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the property so bindings refresh the right value.
        /// </summary>
        protected void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
