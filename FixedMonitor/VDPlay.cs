/*
 * Two plain data holders with no behaviour of their own. ChannelVDPlay groups what one video
 * channel needs: its device ids and name, the original and backup channel rows, its play, pause
 * and event flags, the panel and decoder controls that show it, its position in an outer and an
 * inner table layout, and its stream source and RTSP path. Proxy groups a connection's id,
 * address, port, credentials, path suffixes, source and resolution, filled in through its
 * constructor.
 */
using System;
using System.Data;
using System.Windows.Forms;


using System.Net.Sockets;

using System.AddIn.Hosting;
using WCE.HostAddInViews;
using System.Drawing.Imaging;

using Jacksonsoft;
using System.Data.SqlTypes;

namespace FixedMonitor
{
    public class ChannelVDPlay
    {
        public String strDeviceId {get;set;}
        public String strDeviceBackupId { get; set; }
        public String strDeviceName { get; set; }

        /// <summary>
        /// Two source rows are kept so that playback can move between the original channel and its
        /// backup, as bIsPlayBackup shows.
        /// </summary>
        public DataRow drOriginChInfo { get; set; }
        public int iChannel { get; set; }
        public DataRow drBackupChInfo {get;set;}

        public bool bNeedPlay {get;set;}
        public bool bIsPlayBackup {get;set;}
        public bool bIsEventMonitor {get;set;}
        public int iEventSecs { get; set; }
        public Panel pVD { get; set; }
        /// <summary>
        /// Holds two decoder controls per channel, one named as the high variant.
        /// </summary>
        public AxVideoDecoderLib.AxVideoDecoderObj DVObj { get; set; }
        public AxVideoDecoderLib.AxVideoDecoderObj dvObjHigh { get; set; }
        public TableLayoutPanel tlpSub {get;set;}

        /// <summary>
        /// The root coordinates place the channel in the outer table and the plain coordinates
        /// place it inside tlpSub.
        /// </summary>
        public int iRootTableX {get;set;}
        public int iRootTableY {get;set;}
        public int iTableX {get;set;}
        public int iTableY {get;set;}

        public string strStreamSource { get; set; }
        public Uri uRTSPPath {get;set;}
        public bool bIsPause {get;set;}
        public bool bCoverNeedShowLive {get;set;}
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
        /// Every value is stored as text, the port included. The three extra suffixes are not
        /// parameters of the constructor.
        /// </summary>
        public Proxy(string id, string ip, string port, string account, string password, string suffix, string source, string resolution)
        {
            Id = id;
            Ip = ip;
            Port = port;
            Account = account;
            Password = password;
            Suffix = suffix;

            // These start empty and are meant to be set afterwards through their properties.
            SuffixRecord = "";
            SuffixPc = "";
            SuffixMobile = "";
            
            Source = source;
            Resolution = resolution;
        }
    }
}
