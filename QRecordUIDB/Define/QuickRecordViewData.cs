/*
 * Holds a count for one recording status, for a summary view. The status is set at construction
 * and the count starts at 0. Both properties raise PropertyChanged when set, so a bound view
 * refreshes when either one changes.
 */
using System.ComponentModel;

namespace QRecordUIDB.Define
{
    public class QuickRecordViewData : INotifyPropertyChanged
    {
        RecordStatuss m_RecordStatus;
        int m_Count;

        public QuickRecordViewData(RecordStatuss status) {
            m_RecordStatus = status;
            m_Count = 0;
        }

        public int Count {
            get {
                return m_Count;
            }
            set {
                m_Count = value;
                Update("Count");
            }
        }

        public RecordStatuss RecordStatus
        {
            get
            {
                return m_RecordStatus;
            }
            set
            {
                m_RecordStatus = value;
                Update("RecordStatus");
            }
        }

        //-------

        public event PropertyChangedEventHandler PropertyChanged;
        void Update(string name)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
