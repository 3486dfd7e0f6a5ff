/*
 * Simple holders for server-side settings: a keyed company entry, an FTP session wrapper, keyed
 * HTTP method names, HTTP user levels with credentials, a mapping from method key to user-level
 * key with its own credentials, and a partition overwrite flag. CQFTPProcessData implements change
 * notification, but its Session is a plain auto-property, so replacing the session raises no
 * event.
 */
using System.ComponentModel;
using QNetwork.Protocol.FTP;

namespace QRecordUIDB.Define
{
    public class CQSupportCompanyData
    {
        public int Key { get; set; }
        public string Commpnay { get; set; }
        public CQSupportCompanyData() { }
    }

    public class CQFTPProcessData : INotifyPropertyChanged
    {
        public CQFTPSession Session
        {
            get;
            set;
        }
        
        //------------
        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public class CQHttpMethodData {
        public CQHttpMethodData(int key, string method)
        {
            Key = key;
            Method = method;
        }

        /// <summary>
        /// Key is not set by this constructor and stays 0.
        /// </summary>
        public CQHttpMethodData(string method)
        {
            Method = method;
        }

        public int Key { get; set; }
        public string Method { get; set; }
    }

    public class CQHttpUserLevel {
        public int Key { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class CQHttpMethodMappingData
    {
        public int MethodKey { get; set; }
        public int UserLevelKey { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class CQOverwritePartitionData
    {
        public bool IsOverwrite { get; set; }
        public string Partition { get; set; }
    }
}
