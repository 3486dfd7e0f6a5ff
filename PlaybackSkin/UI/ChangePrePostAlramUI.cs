/*
 * Bindable model holding an alarm time and the start and end of the window around it. Each setter
 * raises PropertyChanged under its own name. The constructor sets the window to 30 seconds either
 * side without raising events. Setters do not adjust one another, so changing Time leaves PreTime
 * and PostTime unchanged until a caller recomputes them.
 */
using System;
using System.ComponentModel;

namespace PlaybackSkin.UI
{
    /// <summary>
    /// ChangePrePostAlramUI 的摘要描述
    /// </summary>
    public class  ChangePrePostAlramUI : INotifyPropertyChanged
    {
		#region PrivateMemberVariables

        private DateTime m_Time;
        private DateTime m_PreTime;
        private DateTime m_PostTime;

		#endregion

        public ChangePrePostAlramUI(DateTime time) 
        {
            m_Time = time;
            // The initial window spans 60 seconds in total.
            m_PreTime = m_Time.AddSeconds(-30);
            m_PostTime = m_Time.AddSeconds(30);
        }

        public DateTime Time
        {
            set
            {
                m_Time = value;
                // The event fires on every assignment, even when the value is unchanged.
                Update("Time");
            }
            get
            {
                return m_Time;
            }
        }

        public DateTime PreTime 
        {
            set
            {
                m_PreTime = value;
                Update("PreTime");
            }
            get
            {
                return m_PreTime;
            }
        }


        public DateTime PostTime
        {
            set
            {
                m_PostTime = value;
                Update("PostTime");
            }
            get
            {
                return m_PostTime;
            }
        }

        #region INotifyPropertyChanged 成員

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name must match the property name exactly, or bound targets will not refresh.
        /// </summary>
        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
