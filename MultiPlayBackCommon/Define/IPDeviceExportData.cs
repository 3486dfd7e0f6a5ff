namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// A device of an export with the .avc file its range is downloaded to.
    /// </summary>
    public class IPDeviceExportData : IPDevice
    {
        public IPDeviceExportData(IPDevice data, string downloadFile)
            : base(data)
        {
            DownloadFile = downloadFile;
        }

        public string DownloadFile { get; set; }
    }
}
