using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using AxVideoDecoderLib;
using DataAccessLibrary;

namespace TalraLix
{
    /// <summary>
    /// Opens a cell's video decoder as the sequence page opens its tiles: streaming type,
    /// resolution path, cover, OSD of the user and PTZ colours. Shared by AdvVDPlayer and
    /// FixedMonitor's FixedVDPlayer, which compiles this file in from here.
    /// </summary>
    public class VDLiveOpener
    {
        private string ConnectionType_;
        private string strLogTag_;

        /// <summary>
        /// Direct-access cameras keyed by DeviceId, as the player read them.
        /// </summary>
        private DataTable dtDircetDevice;

        #region OSD of the user, from display_config
        private Color colorFont = ColorTranslator.FromHtml("#FFFFFF");
        private Color colorTopGradient = ColorTranslator.FromHtml("#A0A0A0");
        private Color colorBottomGradient = ColorTranslator.FromHtml("#000000");
        private int iTime = 1;
        private int iRate = 1;
        private int iResolution = 1;

        private Color colorFontPTZ = ColorTranslator.FromHtml("#FFFFFF");
        private Color colorTopGradientPTZ = ColorTranslator.FromHtml("#0000FF");
        private Color colorBottomGradientPTZ = ColorTranslator.FromHtml("#0000FF");
        private int iTimePTZ = 1;
        private int iRatePTZ = 1;
        private int iResolutionPTZ = 1;
        #endregion

        /// <summary>
        /// Login.cgi answers cached per ip:port for the life of the player.
        /// </summary>
        private Hashtable htCheckedUriStatus = new Hashtable();

        /// <summary>
        /// strLogTag starts the debug line written as each decoder is opened, e.g. "[TALRALIX]".
        /// </summary>
        public VDLiveOpener(string strConnectionType, DataTable dtDirectDevice, string strLogTag)
        {
            ConnectionType_ = strConnectionType;
            dtDircetDevice = dtDirectDevice;
            strLogTag_ = strLogTag;
        }

        public void GetOsdSetting(MySQL_DataAccess da, string strUserId)
        {
            // Once a display_config row exists, each list must have three entries, colours as hex
            // without '#'. The defaults on the fields apply only when there is no row.
            DataTable dt = da.GetInfoData("SELECT osd_colors, osd_info, ptz_osd_colors, ptz_osd_info FROM display_config WHERE user_id = @p0", strUserId).Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                string[] arrOsdColors = dr["osd_colors"].ToString().Split(',');
                this.colorFont = ColorTranslator.FromHtml("#" + arrOsdColors[0]);
                this.colorTopGradient = ColorTranslator.FromHtml("#" + arrOsdColors[1]);
                this.colorBottomGradient = ColorTranslator.FromHtml("#" + arrOsdColors[2]);
                string[] arrOsdInfo = dr["osd_info"].ToString().Split(',');
                this.iTime = int.Parse(arrOsdInfo[0]);
                this.iRate = int.Parse(arrOsdInfo[1]);
                this.iResolution = int.Parse(arrOsdInfo[2]);

                string[] arrOsdColorsPTZ = dr["ptz_osd_colors"].ToString().Split(',');
                this.colorFontPTZ = ColorTranslator.FromHtml("#" + arrOsdColorsPTZ[0]);
                this.colorTopGradientPTZ = ColorTranslator.FromHtml("#" + arrOsdColorsPTZ[1]);
                this.colorBottomGradientPTZ = ColorTranslator.FromHtml("#" + arrOsdColorsPTZ[2]);
                string[] arrOsdInfoPTZ = dr["ptz_osd_info"].ToString().Split(',');
                this.iTimePTZ = int.Parse(arrOsdInfoPTZ[0]);
                this.iRatePTZ = int.Parse(arrOsdInfoPTZ[1]);
                this.iResolutionPTZ = int.Parse(arrOsdInfoPTZ[2]);
            }
        }

        #region Decoder
        public static int GetDevicChNum(DataRow dr)
        {
            // "/ch2" gives 2 and "/ch0" gives 0.
            return Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", ""));
        }

        private Uri GetDeviceRTSPPathFromResolution(DataRow drDeviceInfo, string strRes)
        {
            int chNum = GetDevicChNum(drDeviceInfo);
            // The pc path is the default for every resolution except CIF.
            string strPath = (strRes == "CIF") ? "mobile" : "pc";
            return new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/{2}/ch{3}",
                                        drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], strPath, chNum));
        }

        /// <summary>
        /// Login.cgi tells whether live video may show under a cover; the answer is cached per
        /// ip:port and a failed call counts as no.
        /// </summary>
        public bool CheckifNeedCover(DataRow drDeviceInfo)
        {
            string strTestAddress = string.Format("{0}:{1}", drDeviceInfo["SourceIp"].ToString(), drDeviceInfo["SourcePort"].ToString());
            if (!this.htCheckedUriStatus.ContainsKey(strTestAddress))
            {
                string strResult = "OFF";
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/cgi-bin/guest/Login.cgi", strTestAddress));
                    request.Timeout = 1000;
                    request.KeepAlive = false;
                    request.Method = "GET";
                    request.Proxy = null;
                    request.Credentials = new NetworkCredential(drDeviceInfo["SourceUserId"].ToString(), drDeviceInfo["SourceUserPw"].ToString());
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                    {
                        StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                        foreach (string strLine in reader.ReadToEnd().Split('\n'))
                        {
                            if (strLine.Contains("Supervisor-Covert-Unlock="))
                            {
                                strResult = strLine.Split('=')[1].Trim();
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(string.Format("===== {0}", ex.Message));
                }
                this.htCheckedUriStatus.Add(strTestAddress, strResult == "ON");
            }
            return Convert.ToBoolean(this.htCheckedUriStatus[strTestAddress]);
        }

        /// <summary>
        /// Sets up the decoder and opens its live view, with the rules of the sequence page:
        /// streaming type, resolution path, OSD of the user and PTZ colours. Gives the RTSP path
        /// chosen for the device.
        /// </summary>
        public Uri DoPlayTargetVD(AxVideoDecoderObj vdobj, DataRow drConnectionInfo, string strTitle, bool bCoverNeedShowLive)
        {
            string strStreamingType = ConnectionType_;
            int chNum = GetDevicChNum(drConnectionInfo);
            int iMultiChnNum = chNum - 1;
            if (iMultiChnNum < 0)
                iMultiChnNum = 0;

            if (drConnectionInfo["StreamingState"].ToString() != "" && drConnectionInfo["StreamingState"].ToString() != "0")
                strStreamingType = drConnectionInfo["StreamingState"].ToString();

            // Any type other than TCP or UDP: multicast devices use MULTICAST, or MULTICAST_QUICK
            // with a pc multicast address; all others TCP.
            if (strStreamingType != "TCP" && strStreamingType != "UDP")
            {
                if (drConnectionInfo["is_multicast"].ToString() == "1")
                {
                    if (ConnectionType_ == "MULTICAST_QUICK" && drConnectionInfo["multicastIp_pc"].ToString() != "0" && drConnectionInfo["multicastPort_pc"].ToString() != "0")
                        vdobj.get_SetIPPort(0, 0, drConnectionInfo["multicastIp_pc"].ToString(), Convert.ToInt32(drConnectionInfo["multicastPort_pc"].ToString()));
                    else
                        strStreamingType = "MULTICAST";
                }
                else
                    strStreamingType = "TCP";
            }
            vdobj.get_SetTransferMethod(0, strStreamingType);
            vdobj.get_SetReceiveBufferSize(0, 0, 819200);
            vdobj.get_SetTimeout(0, 1, 6000);
            vdobj.get_SetStreamFormat(0, "H264");

            string strCurrentRes = "D1";
            if (drConnectionInfo["ScaledStreamingState"].ToString() != "" && drConnectionInfo["ScaledStreamingState"].ToString() != "0")
                strCurrentRes = drConnectionInfo["ScaledStreamingState"].ToString();
            if (strCurrentRes == "D1")
                vdobj.get_SetMobilePath(0, 0);
            else
                vdobj.get_SetMobilePath(0, 1);

            if (drConnectionInfo["is_PTZ"].ToString() == "1")
                vdobj.get_SetCacheTime(0, 0);

            vdobj.get_SetChannelTitle(iMultiChnNum, strTitle);
            vdobj.get_SetAutoRelogin(0, 3, 3000);
            vdobj.get_ShowErrorMsg(0, 0, 0);//hide error msg;

            // TCP picks the pc or mobile path by resolution, the other types the pc path.
            Uri uRTSPPath;
            if (strStreamingType == "TCP")
                uRTSPPath = GetDeviceRTSPPathFromResolution(drConnectionInfo, strCurrentRes);
            else
                uRTSPPath = GetDeviceRTSPPathFromResolution(drConnectionInfo, "D1");

            if (drConnectionInfo["device_group_id"].ToString() != "78")
            {
                vdobj.get_SetResolution(0, strCurrentRes);
                if (drConnectionInfo["is_multicast"].ToString() == "1")
                    vdobj.get_SetRtspPath(0, uRTSPPath.ToString());
            }

            vdobj.get_SetSingleChannel(0, chNum);
            vdobj.get_SetLiveConfig(0, 0, 1, 0, 0);//hide watermark
            if (strStreamingType == "TCP")
                vdobj.get_SetLiveConfig(0, 2, 1, 0, 0);//use mobile buffer

            if (chNum != 0)
            {
                if (bCoverNeedShowLive)
                    vdobj.get_SetLiveConfig(0, 3, 1, 0, 0);
                else
                    vdobj.get_SetLiveConfig(0, 3, 0, 0, 0);//cover hide
            }

            // A whole NVR (channel 0) gets a title and OSD for each of its device_channels.
            if (!(drConnectionInfo["is_NVR"].ToString() == "1" && chNum == 0))
                SetChannelOsd(vdobj, iMultiChnNum, colorFont, colorTopGradient, colorBottomGradient, iTime, iRate, iResolution);
            else
            {
                for (int chn = int.Parse(drConnectionInfo["device_channels"].ToString()), i = 0; i < chn; i++)
                {
                    vdobj.get_SetChannelTitle(i, strTitle + "_" + (i + 1));
                    SetChannelOsd(vdobj, i, colorFont, colorTopGradient, colorBottomGradient, iTime, iRate, iResolution);
                }
            }

            // A direct camera gives its own address, and PTZ colours when it is a PTZ camera.
            string strSourceIp = drConnectionInfo["SourceIp"].ToString();
            if (dtDircetDevice.Rows.Contains(drConnectionInfo["device_id"]))
            {
                DataRow dr = dtDircetDevice.Rows.Find(drConnectionInfo["device_id"]);
                strSourceIp = dr["SourceIp"].ToString();
                if (dr["is_PTZ"].ToString() == "1")
                {
                    vdobj.get_SetRGBColor(iMultiChnNum, 0, 0, 0, 255);
                    SetChannelOsd(vdobj, iMultiChnNum, colorFontPTZ, colorTopGradientPTZ, colorBottomGradientPTZ, iTimePTZ, iRatePTZ, iResolutionPTZ);
                }
            }

            Debug.WriteLine(strLogTag_ + " Opening " + drConnectionInfo["device_name"].ToString());
            vdobj.get_LiveOpen(0, strSourceIp, Convert.ToInt32(drConnectionInfo["SourcePort"]), drConnectionInfo["SourceUserId"].ToString(), drConnectionInfo["SourceUserPw"].ToString());
            return uRTSPPath;
        }

        private void SetChannelOsd(AxVideoDecoderObj vdobj, int iCh, Color cFont, Color cTop, Color cBottom, int iShowTime, int iShowRate, int iShowResolution)
        {
            vdobj.get_SetRGBColor(iCh, 1, cFont.R, cFont.G, cFont.B);
            vdobj.get_SetRGBColor(iCh, 2, cTop.R, cTop.G, cTop.B);
            vdobj.get_SetRGBColor(iCh, 3, cBottom.R, cBottom.G, cBottom.B);
            vdobj.get_SetLiveConfig(iCh, 1, iShowTime, 0, 0);
            vdobj.get_SetLiveConfig(iCh, 6, iShowRate, 0, 0);
            vdobj.get_SetLiveConfig(iCh, 7, iShowResolution, 0, 0);
        }
        #endregion
    }
}
