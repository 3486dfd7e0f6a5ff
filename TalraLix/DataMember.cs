/*
 * Plain data holders for video playback and stream routing. ChannelVDPlay carries one decoder
 * cell's device rows, panel, decoder object and play flags, and owns the decoder so that Dispose
 * releases it. Proxy and ProxyDevice bundle connection fields for a stream source and for a device
 * with its CMS and RTSP endpoints. None of them fetches or checks data: callers fill the
 * properties and read them back.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace TalraLix
{ 
    /// <summary>
    /// Dispose releases only DVObj. The panel, the data rows and the flags keep whatever values
    /// they had.
    /// </summary>
    public class ChannelVDPlay : IDisposable
    { 
        public string strDeviceId { get; set; }
        public string strDeviceBackupId { get; set; }
        public string strDeviceName { get; set; }

        public DataRow drOriginChInfo { get; set; }
        public int iChannel { get; set; }

        public DataRow drBackupChInfo { get; set; }

        public bool bNeedPlay { get; set; }
        public bool bIsPlayBackup { get; set; } 

        public Panel pVD { get; set; }
        public AxVideoDecoderLib.AxVideoDecoderObj DVObj { get; set; } 

        public int iTableX { get; set; }
        public int iTableY { get; set; }

        public string strStreamSource { get; set; }
        public Uri uRTSPPath { get; set; }
        public bool bIsPause { get; set; }
        public bool bCoverNeedShowLive { get; set; }

        /// <summary>
        /// Disposes the decoder, which also takes it off its panel; DVObj is then null, the mark of
        /// a closed cell.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call finds DVObj null and does nothing.
            if (DVObj != null)
            {
                DVObj.Dispose();
                DVObj = null;
            }
        }
    }

    public class Proxy
    {
        public string Id { get; set; }
        public string Ip { get; set; }
        public string Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string Suffix { get; set; }
        public string SuffixRecord { get; set; }
        public string SuffixPc { get; set; }
        public string SuffixMobile { get; set; }
        public string Source { get; set; }
        public string Resolution { get; set; }

        /// <summary>
        /// The three extra suffixes are not constructor parameters and start as empty strings. Set
        /// them through their properties afterwards.
        /// </summary>
        public Proxy(string id, string ip, string port, string account, string password, 
            string suffix, string source, string resolution)
        {
            this.Id = id;
            this.Ip = ip;
            this.Port = port;
            this.Account = account;
            this.Password = password;
            this.Suffix = suffix;
            this.SuffixRecord = "";
            this.SuffixPc = "";
            this.SuffixMobile = "";
            this.Source = source;
            this.Resolution = resolution;
        }
    }

    public class ProxyDevice
    {
        public string DeivceID { get; set; }
        public int CmsID { get; set; }
        public int CmsDeviceID { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string CmsIP { get; set; }
        public int CmsPort { get; set; }
        public int CmsRecPort { get; set; }
        public string RtspIP { get; set; }
        public int RtspPort { get; set; }


        /// <summary>
        /// Leaves strings null and numbers zero, for callers that fill the properties one by one.
        /// </summary>
        public ProxyDevice()
        {

        }

        /// <summary>
        /// Copies each argument into the property in the same position; deviceID is stored in
        /// DeivceID.
        /// </summary>
        public ProxyDevice(string deviceID, int cmsID, int cmsDeviceID, string ip, int port, string cmsIp, int cmsPort, int cmsRecPort, string rtspIp, int rtspPort)
        {
            this.DeivceID = deviceID;
            this.CmsID = cmsID;
            this.CmsDeviceID = cmsDeviceID;
            this.IP = ip;
            this.Port = port;
            this.CmsIP = cmsIp;
            this.CmsPort = cmsPort;
            this.CmsRecPort = cmsRecPort;
            this.RtspIP = rtspIp;
            this.RtspPort = rtspPort;
        }

    }
}
