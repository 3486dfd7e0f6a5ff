/*
 * Describes one disk: its raw free and total bytes, the used bytes derived from them, a name and a
 * state. The byte counts are kept as long values, and the HDDFree, HDDTotal and HDDUse properties
 * divide by 2^30 to report gigabytes as doubles. Only HDDName and HDDState raise change events.
 */
using System.ComponentModel;
using System.Timers;

namespace QRecordUIDB.Define
{
    public class HDDStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// HDD 狀態
        /// </summary>
        public enum HDDStates { 
            /// <summary>
            /// 空白
            /// </summary>
            None, 

            /// <summary>
            /// 覆蓋式抹死
            /// </summary>
            Overwrite, 

            /// <summary>
            /// 空間已滿
            /// </summary>
            Full 
        };

        long m_HDDTotal;
        long m_HDDFree;
        long m_HDDUse;
        string m_HDDName;
        HDDStates m_HDDState;

        double m_GBTr;

        public HDDStatus() {
            // The last factor is a double, so 1024 * 1024 is an int product and the final
            // multiplication gives 1073741824.0. This keeps the later divisions in floating point;
            // for example, 53687091200 free bytes report as 50.0.
            m_GBTr = 1024 * 1024 * 1024.0;
        }

        public HDDStatus(HDDStatus data) : this() {
            m_HDDFree = data.m_HDDFree;
            m_HDDName = data.m_HDDName;
            m_HDDTotal = data.m_HDDTotal;
            // Used space is recomputed from the source's total and free values rather than copied.
            m_HDDUse = m_HDDTotal - m_HDDFree;
            m_HDDState = data.m_HDDState;
        }

        public HDDStatus(string disk, long free, long total) : this() {
            m_HDDName = disk;
            m_HDDFree = free;
            m_HDDTotal = total;
            // Example: a total of 500 and a free value of 200 give a use of 300. A free value
            // larger than the total gives a negative use.
            m_HDDUse = total - free;
        }

        public long HDDFree_Real {
            get {
                return m_HDDFree;
            }
            set {
                // Changes only the raw value. HDDUse keeps the figure computed at construction,
                // and no change event is raised.
                m_HDDFree = value;
            }
        }

        public long HDDTotal_Real
        {
            get
            {
                return m_HDDTotal;
            }
            set
            {
                m_HDDTotal = value;
            }
        }

        public string HDDName
        {
            get {
                return m_HDDName;
            }
            set {
                m_HDDName = value;
                Update("HDDName");
            }
        }

        public double HDDFree {
            get {
                return m_HDDFree / m_GBTr;
            }
        }

        public double HDDTotal
        {
            get {
                return m_HDDTotal / m_GBTr;
            }
        }

        public double HDDUse
        {
            get {
                return m_HDDUse / m_GBTr;
            }
        }

        /// <summary>
        /// 包含 None, Overwrite, Full
        /// </summary>
        public HDDStates HDDState
        {
            get {
                return m_HDDState;
            }
            set {
                m_HDDState = value;
                Update("HDDState");
            }
        }

        //------------------
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
