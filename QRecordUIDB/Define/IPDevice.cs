/*
 * Bindable network device record. Each property setter stores its backing field and then raises
 * PropertyChanged with the property name through Update, which derived classes also call. The
 * static Compare and Copy work on the eight address, credential and identity fields. Key and
 * StreamingState take part in neither.
 */
using System;
namespace QRecordUIDB.Define
{
    public class IPDevice : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Only Key, Name and the credentials get defaults; IP, MAC, Type and Company stay null and
        /// Port stays 0.
        /// </summary>
        public IPDevice()
        {
            Key = 0;
            m_Name = "Unknow";
            m_Account = m_Password = "admin";
        }
        /// <summary>
        /// Copies backing fields directly, including Key but not StreamingState, so no
        /// PropertyChanged is raised; data must not be null.
        /// </summary>
        public IPDevice(IPDevice data)
        {
            Key = data.Key;
            m_Name = data.m_Name;
            m_Account = data.m_Account;
            m_IP = data.m_IP;
            m_MAC = data.m_MAC;
            m_Password = data.m_Password;
            m_Port = data.m_Port;
            m_Type = data.m_Type;
            m_Company = data.m_Company;
        }
        public int Key { get; set; }
        protected string m_Name;
        public string Name { get { return m_Name; } set { m_Name = value; Update("Name"); } }

        protected string m_Account;
        protected string m_Password;
        protected string m_IP;
        public string IP { get { return m_IP; } set { m_IP = value; Update("IP"); } }

        protected int m_Port;
        public int Port { get { return m_Port; } set { m_Port = value; Update("Port"); } }

        public string Account { get { return m_Account; } set { m_Account = value; Update("Account"); } }
        public string Password { get { return m_Password; } set { m_Password = value; Update("Password"); } }
        protected string m_MAC;
        public string MAC { get { return m_MAC; } set { m_MAC = value; Update("MAC"); } }

        protected string m_Type;
        public string Type { get { return m_Type; } set { m_Type = value; Update("Type"); } }

        protected string m_Company;
        public string Company { get { return m_Company; } set { m_Company = value; Update("Company"); } }
        
        public string StreamingState { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing while no handler is attached, which is the case during construction, so
        /// setter calls made in constructors notify no one.
        /// </summary>
        protected void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Reads backing fields and returns false as soon as one of the eight differs. The string
        /// checks are ordinal, so two MAC values that differ only in letter case count as
        /// different.
        /// </summary>
        public static bool Compare(IPDevice src, IPDevice dst)
        {
            bool ret = true;
            if (src.m_Account != dst.m_Account)
                ret = false;
            else if (src.m_Company != dst.m_Company)
                ret = false;
            else if (src.m_IP != dst.m_IP)
                ret = false;
            else if (src.m_MAC != dst.m_MAC)
                ret = false;
            else if (src.m_Name != dst.m_Name)
                ret = false;
            else if (src.m_Password != dst.m_Password)
                ret = false;
            else if (src.m_Port != dst.m_Port)
                ret = false;
            else if (src.m_Type != dst.m_Type)
                ret = false;

            return ret;
        }
        /// <summary>
        /// Goes through the public setters, so dst raises PropertyChanged once for each of the
        /// eight properties, even when a value is unchanged.
        /// </summary>
        public static void Copy(IPDevice dst, IPDevice src)
        {
            dst.IP = src.IP;
            dst.Port = src.Port;
            dst.Account = src.Account;
            dst.Password = src.Password;
            dst.MAC = src.MAC;
            dst.Name = src.Name;
            dst.Type = src.Type;
            dst.Company = src.Company;
        }
    }
}
