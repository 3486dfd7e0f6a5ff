/*
 * Holds the IP, the command text and the HTTP session of one request. All three are plain
 * auto-properties, so assigning them raises no change event even though the class implements
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using QNetwork.Protocol.Http;

namespace QRecordUIDB.Define
{
    public class HttpPorcessData : INotifyPropertyChanged
    {
        public string IP
        {
            get;
            set;
        }

        public string Command
        {
            get;
            set;
        }
        

        public IQHttpSession Session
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
}
