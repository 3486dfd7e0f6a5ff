/*
 * Holds the state one timeline bar reads and writes: cursor time, selection, zoom span and the
 * recorded ranges per channel. The cursor, selection, zoom, selection flags and RefreshFlag raise
 * PropertyChanged through Update, so a bound bar redraws when they change. The plain
 * auto-properties, such as IsDrag, IsSeek and the titles, raise nothing. It implements
 * IMilestoneData so a MilestoneBar can move the cursor and selection during a drag.
 */
using System;
using MultiPlayBackCommon;
using MultiPlayBackCommon.Define;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// The DataContext of one MilestoneBar: its titles, ranges, cursor, selection and zoom.
    /// </summary>
    public class TimelineControl : System.ComponentModel.INotifyPropertyChanged, IMilestoneData
    {
        public TimelineControl()
        {
            m_CurrentDateTime = DateTime.Now;
            // Begin equal to End is an empty selection, which the bar does not draw until a drag
            // makes End later.
            m_SelectBegin = m_SelectEnd = m_CurrentDateTime;
            // Five minutes matches the first zoom step, slider value 0.
            m_ShowDuration = TimeSpan.FromMinutes(5);
            TotalDeviceData = new CQRangeDictionary();
        }

        public string SelectionTitleBeginLeft { get; set; }
        public string SelectionTitleEndLeft { get; set; }
        public string SelectionTitleDurationLeft { get; set; }
        public string SelectionTitleBeginRight { get; set; }
        public string SelectionTitleEndRight { get; set; }
        public string SelectionTitleDurationRight { get; set; }
        public string DeviceName { get; set; }
        public string DeviceName1 { get; set; }

        public bool IsShowDeviceData { get; set; }
        public bool IsShowTotalData { get; set; }
        public bool IsShowTimeGrid { get; set; }
        public bool IsSeek { get; set; }
        public bool IsDrag { get; set; }
        public bool IsPlaySelectRange { get; set; }

        protected bool m_IsShowSelectRange;
        public bool IsShowSelectRange { get { return m_IsShowSelectRange; } set { m_IsShowSelectRange = value; Update("IsShowSelectRange"); } }

        protected bool m_IsShowSelectRangeFeature;
        public bool IsShowSelectRangeFeature { get { return m_IsShowSelectRangeFeature; } set { m_IsShowSelectRangeFeature = value; Update("IsShowSelectRangeFeature"); } }

        protected bool m_RefreshFlag;
        /// <summary>
        /// Setting it, even to the value it already has, raises PropertyChanged, which makes any
        /// subscribed bar redraw.
        /// </summary>
        public bool RefreshFlag { get { return m_RefreshFlag; } set { m_RefreshFlag = value; Update("RefreshFlag"); } }

        protected DateTime m_CurrentDateTime;
        public DateTime CurrentDateTime { get { return m_CurrentDateTime; } set { m_CurrentDateTime = value; Update("CurrentDateTime"); } }

        protected DateTime m_SelectBegin;
        public DateTime SelectBegin { get { return m_SelectBegin; } set { m_SelectBegin = value; Update("SelectBegin"); } }

        protected DateTime m_SelectEnd;
        public DateTime SelectEnd { get { return m_SelectEnd; } set { m_SelectEnd = value; Update("SelectEnd"); } }

        public DateTime TemplateSeekTime { get; set; }

        public int Index { get; set; }

        protected TimeSpan m_ShowDuration;
        public TimeSpan ShowDuration { get { return m_ShowDuration; } set { m_ShowDuration = value; Update("ShowDuration"); } }

        /// <summary>
        /// Starts empty; with no keys the bar draws no range rows.
        /// </summary>
        public CQRangeDictionary TotalDeviceData { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is raised only when at least one handler is attached; with none, setters
        /// just store the value.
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
