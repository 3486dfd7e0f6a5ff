using System;
using System.Collections.ObjectModel;
using System.Globalization;
using MultiPlayBack.Define;
using MultiPlayBackCommon.Define;

namespace MultiPlayBack.UIData
{
    /// <summary>
    /// The DataContext of Window_Export: where to write, the format and resolution, and the devices
    /// of the range. The folder name starts as the time the window opens.
    /// </summary>
    public class Window_ExportUIData
    {
        public Window_ExportUIData(Language lang)
        {
            Lang = lang;
            DeviceList = new ObservableCollection<IPDeviceItemExport>();
            SavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            FolderName = DateTime.Now.ToString("yyyyMMdd_HHmmss", DateTimeFormatInfo.InvariantInfo);
            ExportFormats = (ExportData.ExportFormats[])Enum.GetValues(typeof(ExportData.ExportFormats));
            ExportResolutions = (ExportData.ExportResolutions[])Enum.GetValues(typeof(ExportData.ExportResolutions));
        }

        public Language Lang { get; set; }

        public ExportData.ExportFormats ExportFormat { get; set; }

        public ExportData.ExportResolutions ExportResolution { get; set; }

        public ExportData.ExportFormats[] ExportFormats { get; private set; }

        public ExportData.ExportResolutions[] ExportResolutions { get; private set; }

        public ObservableCollection<IPDeviceItemExport> DeviceList { get; set; }

        public string SavePath { get; set; }

        public string FolderName { get; set; }
    }
}
