/*
 * Describes one queued export and reports its progress: the range, target folder, format,
 * resolution and the devices with their download files. FolderName, Progress, ProgressMax and
 * IsExported raise PropertyChanged, so a bound list row updates while the export runs. The range,
 * path, format and devices do not raise it.
 */
using System;
using System.Collections.Generic;
namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// One queued export: the range, where it goes, its format and the devices. The export list
    /// shows FolderName and Progress against ProgressMax.
    /// </summary>
    public class ExportData : System.ComponentModel.INotifyPropertyChanged
    {
        public enum ExportFormats
        {
            AVC,
            AVI
        }

        public enum ExportResolutions
        {
            Original,
            FullHD,
            HD
        }

        public ExportData()
        {
            // Starts empty rather than null, so devices can be added at once.
            DeviceList = new List<IPDeviceExportData>();
            // Set on the field, so no change is raised. With the default of 100, Progress reads as
            // a percentage, e.g. 25 is a quarter done.
            m_ProgressMax = 100;
        }

        public DateTime Begin { get; set; }

        public DateTime End { get; set; }

        public string SavePath { get; set; }

        protected string m_FolderName;
        public string FolderName { get { return m_FolderName; } set { m_FolderName = value; Update("FolderName"); } }

        public ExportFormats ExportFormat { get; set; }

        public ExportResolutions ExportResolution { get; set; }

        public List<IPDeviceExportData> DeviceList { get; set; }

        protected double m_Progress;
        public double Progress { get { return m_Progress; } set { m_Progress = value; Update("Progress"); } }

        protected double m_ProgressMax;
        public double ProgressMax { get { return m_ProgressMax; } set { m_ProgressMax = value; Update("ProgressMax"); } }

        protected bool m_IsExported;
        public bool IsExported { get { return m_IsExported; } set { m_IsExported = value; Update("IsExported"); } }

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
