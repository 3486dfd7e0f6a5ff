/*
 * Holds the main window's bound state: language texts, channel and NVR device lists, the
 * timelines, queued exports and the selection mode. The constructor builds two lookups on the same
 * six spans. One maps a slider step to a span and the other maps that span to its label, so a
 * slider value finds both the zoom span and its text. Index, IsSearchNVR, IsStartPlayback and
 * SelectMode raise PropertyChanged; the collections notify through ObservableCollection instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MultiPlayBack.Define;
using MultiPlayBackCommon.Define;

namespace MultiPlayBack.UIData
{
    /// <summary>
    /// The DataContext of MultiPlayback: texts, device lists, timelines, exports and the zoom steps
    /// of the scale slider.
    /// </summary>
    public class MultiPlayBackUIData : System.ComponentModel.INotifyPropertyChanged
    {
        public enum SelectModes
        {
            Channel,
            NVR
        }

        public MultiPlayBackUIData()
        {
            // Lang is set first because the scale labels below are read from it.
            Lang = Language.Create();
            DeviceList = new ObservableCollection<IPDeviceItem>();
            NVRList = new ObservableCollection<IPDeviceItem>();
            TimelineList = new ObservableCollection<TimelineControl>();
            ExportList = new ObservableCollection<ExportData>();

            // Slider value (0 to 5) to the time the bar's width spans.
            ShowTimeSpan = new Dictionary<double, TimeSpan>();
            // Keys are doubles, so a lookup needs an exact whole step; a value such as 2.5 finds
            // no key.
            ShowTimeSpan.Add(0, TimeSpan.FromMinutes(5));
            ShowTimeSpan.Add(1, TimeSpan.FromMinutes(10));
            ShowTimeSpan.Add(2, TimeSpan.FromMinutes(30));
            ShowTimeSpan.Add(3, TimeSpan.FromHours(1));
            ShowTimeSpan.Add(4, TimeSpan.FromHours(2));
            ShowTimeSpan.Add(5, TimeSpan.FromHours(4));

            // Keys must equal the ShowTimeSpan values exactly, e.g. step 3 gives one hour, which
            // finds the one-hour label.
            MilestoneScales = new Dictionary<TimeSpan, string>();
            MilestoneScales.Add(TimeSpan.FromMinutes(5), Lang.MilestoneBar_Scale_5min);
            MilestoneScales.Add(TimeSpan.FromMinutes(10), Lang.MilestoneBar_Scale_10min);
            MilestoneScales.Add(TimeSpan.FromMinutes(30), Lang.MilestoneBar_Scale_30min);
            MilestoneScales.Add(TimeSpan.FromHours(1), Lang.MilestoneBar_Scale_1Hour);
            MilestoneScales.Add(TimeSpan.FromHours(2), Lang.MilestoneBar_Scale_2Hour);
            MilestoneScales.Add(TimeSpan.FromHours(4), Lang.MilestoneBar_Scale_4Hour);
        }

        public Language Lang { get; set; }

        public ObservableCollection<IPDeviceItem> DeviceList { get; set; }

        public ObservableCollection<IPDeviceItem> NVRList { get; set; }

        public ObservableCollection<TimelineControl> TimelineList { get; set; }

        public ObservableCollection<ExportData> ExportList { get; set; }

        public Dictionary<double, TimeSpan> ShowTimeSpan { get; set; }

        public Dictionary<TimeSpan, string> MilestoneScales { get; set; }

        protected int m_Index;
        public int Index { get { return m_Index; } set { m_Index = value; Update("Index"); } }

        protected bool m_IsSearchNVR;
        public bool IsSearchNVR { get { return m_IsSearchNVR; } set { m_IsSearchNVR = value; Update("IsSearchNVR"); } }

        protected bool m_IsStartPlayback;
        public bool IsStartPlayback { get { return m_IsStartPlayback; } set { m_IsStartPlayback = value; Update("IsStartPlayback"); } }

        protected SelectModes m_SelectMode;
        /// <summary>
        /// IsNVRMode has no setter and depends on SelectMode, so its change is raised here too.
        /// </summary>
        public SelectModes SelectMode { get { return m_SelectMode; } set { m_SelectMode = value; Update("SelectMode"); Update("IsNVRMode"); } }

        public bool IsNVRMode { get { return SelectMode == SelectModes.NVR; } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
