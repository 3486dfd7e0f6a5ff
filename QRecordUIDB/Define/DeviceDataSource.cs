/*
 * Holds the choice between a local and a remote database, together with the remote server's
 * address, database name, account, password and port. Each property raises PropertyChanged when
 * set. The constructor starts in local mode with the remote values prefilled, and Copy takes all
 * seven values from another instance. IsUseLocal and IsUseRemote are separate flags that this
 * class does not keep opposite, so each one is set on its own.
 */
using System.ComponentModel;

namespace QRecordUIDB.Define
{
    /// <summary>
    /// 紀錄裝置是使用 Local 還是 Remote 資料庫
    /// 假如為 Local 時， UI 裡的參數都會鎖住
    /// 假如為 Remote 時， UI 裡的參數可以手動更改，並且連到  Remote 的資料庫
    /// </summary>
    public class DeviceDataSource : INotifyPropertyChanged
    {
        bool m_IsUseLocal;
        bool m_IsUseRemote;
        string m_RemoteDB_IP;
        string m_RemoteDB_DBName;
        string m_RemoteDB_Account;
        string m_RemoteDB_Password;
        int m_RemoteDB_Port;

        /// <summary>
        /// The remote fields get defaults even in local mode, so switching to remote shows
        /// filled-in values.
        /// </summary>
        public DeviceDataSource() {
            m_IsUseLocal = true;
            m_IsUseRemote = false;
            m_RemoteDB_IP = "127.0.0.1";
            m_RemoteDB_Account = "root";
            m_RemoteDB_Password = "<db-password>";
            m_RemoteDB_Port = 88;
            m_RemoteDB_DBName = "AVM600System";
        }

        /// <summary>
        /// Assigns through the properties, so each of the seven values raises its own change event
        /// on this instance, even when the value is unchanged.
        /// </summary>
        public void Copy(DeviceDataSource data)
        {
            IsUseLocal = data.IsUseLocal;
            IsUseRemote = data.IsUseRemote;
            RemoteDB_Account = data.RemoteDB_Account;
            RemoteDB_DBName = data.RemoteDB_DBName;
            RemoteDB_IP = data.RemoteDB_IP;
            RemoteDB_Password = data.RemoteDB_Password;
            RemoteDB_Port = data.RemoteDB_Port;
        }

        public bool IsUseLocal
        {
            get
            {
                return m_IsUseLocal;
            }
            set
            {
                m_IsUseLocal = value;
                Update("IsUseLocal");
            }
        }

        public bool IsUseRemote
        {
            get
            {
                return m_IsUseRemote;
            }
            set
            {
                m_IsUseRemote = value;
                Update("IsUseRemote");
            }
        }

        public string RemoteDB_IP
        {
            get
            {
                return m_RemoteDB_IP;
            }
            set
            {
                m_RemoteDB_IP = value;
                Update("RemoteDB_IP");
            }
        }

        public string RemoteDB_DBName
        {
            get
            {
                return m_RemoteDB_DBName;
            }
            set
            {
                m_RemoteDB_DBName = value;
                Update("RemoteDB_DBName");
            }
        }

        public string RemoteDB_Account
        {
            get
            {
                return m_RemoteDB_Account;
            }
            set
            {
                m_RemoteDB_Account = value;
                Update("RemoteDB_Account");
            }
        }

        public string RemoteDB_Password
        {
            get
            {
                return m_RemoteDB_Password;
            }
            set
            {
                m_RemoteDB_Password = value;
                Update("RemoteDB_Password");
            }
        }

        public int RemoteDB_Port
        {
            get
            {
                return m_RemoteDB_Port;
            }
            set
            {
                m_RemoteDB_Port = value;
                Update("RemoteDB_Port");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        void Update(string name)
        {
            if (PropertyChanged != null) 
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


        public override string ToString()
        {
            // Returns fixed text rather than any setting, so the password and the other values do
            // not appear when the object is converted to a string.
            return "DeviceDataSource";
        }
    }
}
