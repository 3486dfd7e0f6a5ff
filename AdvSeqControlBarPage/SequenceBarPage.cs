/*
 * Shows a form that cycles through pages of live camera grids for one layout stored in the
 * database, keeping each page on screen for its configured number of one-second ticks. The
 * constructor reads the layout's page sizes, names and durations. It builds one tab per page with
 * a grid of black placeholder panels and caches each page's camera rows, and Load then selects
 * page 0. Each page change closes the decoders of pages that are neither shown nor the previous
 * next page, builds and opens the shown page if it is not already playing, and preloads the page
 * after it. A background timer, sharing syncRoot with the UI thread, polls a selections table to
 * frame the hovered camera in red and switches channels to and from their backup devices. In
 * windowed mode the position is saved per user, and Ctrl+S saves a JPEG from each open decoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AxVideoDecoderLib;
using DataAccessLibrary;
using System.IO;
using System.Diagnostics;
using System.Timers;
using CMS.Utility;
using TalraLix;
namespace AdvSeqControlBarPage
{
    /// <summary>
    /// Most work runs on the UI thread, except tCheckEMAP's Elapsed handler and the CloseChannel
    /// work items, which run on pool threads. Work those threads do on controls goes through
    /// UIThreadWork, and syncRoot serialises the timer checks with page building and opening.
    /// </summary>
    public class SequenceBarPage : Form
    {
        public int iChannels_ = 0;
        /// <summary>
        /// Holds every channel built by PrepareVD on any page, in build order; CloseChannel removes
        /// closed ones on the UI thread. Snapshots, hover framing, backup checks and FormClosing
        /// all walk this list, so it also contains the preloaded next page and any page not yet
        /// closed.
        /// </summary>
        List<ChannelVDPlay> lstVDChannelPlay;
        /// <summary>
        /// Open channels per page index, with six slots for pages 0 to 5. A null slot means the
        /// page was never opened or has been closed by tcLive_SelectedIndexChanged; PrepareVD fills
        /// it.
        /// </summary>
        List<ChannelVDPlay>[] arrListVDChannelPlayTab = new List<ChannelVDPlay>[6];

        MySQL_DataAccess da = new MySQL_DataAccess();
        /// <summary>
        /// Parallel comma lists from nvr_setting in which entry i of each describes page i. For
        /// example, play_path "9,4", block_name "Lobby,Gate" and block_duration "30,15" give a 3x3
        /// page shown for 30 ticks and then a 2x2 page shown for 15.
        /// </summary>
        string[] arrScaleNum;
        /// <summary>
        /// Shared lock between the pool-thread tCheckEMAP handler and the UI-thread page building
        /// and opening, so a backup check never changes channel flags while a page is being built
        /// or opened.
        /// </summary>
        private Object syncRoot = new Object();

        string[] arrBlockName;
        string[] arrBlockDuration;

        /// <summary>
        /// The last hovered device id seen and the one just read from the selections table. They
        /// differ only on the poll where the hover changed, and that poll triggers one border
        /// repaint.
        /// </summary>
        string strPreHoverDeviceId = "0";
        string strCurrentHoverDeviceId = "0";

        /// <summary>
        /// Put into the display_config and privilege_controller_user queries after EscapeSqlValue.
        /// </summary>
        string strUserId_ = "0";
        /// <summary>
        /// The nvr_id that selects this layout's mapping and setting rows.
        /// </summary>
        int iLayoutSettingId_ = 0;
        bool bIsRemote_ = false;
        /// <summary>
        /// These defaults are replaced in the constructor from the ConnectionType and
        /// ConnectionHighType app settings. ConnectionType_ is the streaming type DoPlayTargetVD
        /// starts from.
        /// </summary>
        string ConnectionType_ = "MULTICAST";
        string ConnectionHighType_ = "MULTICAST_STANDARD";

        int iScreenId = 0;

        /// <summary>
        /// Host and port of the database whose selections table GetCurrentSelections polls for the
        /// hovered device.
        /// </summary>
        string strSelectionIp_ = "127.0.0.1";
        string strSelectionPort_ = "3306";

        /// <summary>
        /// Configuration of another executable, opened by file name when the form is created; the
        /// constructor reads two app settings from it.
        /// </summary>
        public Configuration config = ConfigurationManager
           .OpenExeConfiguration("TalraLix.exe");

        PropertyInfo _PropertyInfo = null;

        /// <summary>
        /// OSD colours and flags for normal cameras, plus a PTZ set used for direct devices flagged
        /// is_PTZ. GetOsdSetting first gives both fixed defaults and then the user's display_config
        /// values.
        /// </summary>
        private Color colorFont;
        private Color colorTopGradient;
        private Color colorBottomGradient;
        private int iTime;
        private int iRate;
        private int iResolution;

        private Color colorFontPTZ;
        private Color colorTopGradientPTZ;
        private Color colorBottomGradientPTZ;
        private int iTimePTZ;
        private int iRatePTZ;
        private int iResolutionPTZ;
        /// <summary>
        /// Full mode fills the chosen screen's working area and clears the saved position. Windowed
        /// mode is sizable, honours bIsTopMost and saves its position when moved or resized.
        /// </summary>
        bool bIsFull_ = true;
        /// <summary>
        /// Saved "x,y,width,height" from the arguments, e.g. "100,50,800,600"; an empty value
        /// centres the window on screen.
        /// </summary>
        string strWindowPos = "";
        bool bIsTopMost = true;
        /// <summary>
        /// Localised strings; the constructor reads the SequencialViewTitle and
        /// SequencialPrepareMsg keys from it.
        /// </summary>
        System.Collections.Hashtable ht = new System.Collections.Hashtable();
        /// <summary>
        /// A non-empty value places the window through TVWallDisplay and stops Move and Resize from
        /// saving the position.
        /// </summary>
        string strTVWallMonitorIDs = "";
        /// <summary>
        /// Camera rows per page index, fetched once by GetAllPlayCamInfo. PrepareVD builds from
        /// these, so mapping changes made after start are not seen.
        /// </summary>
        List<DataTable> ltPlayCamInfo = new List<DataTable>();
        /// <summary>
        /// Status per device id: 0 means it may be opened, 1 means LiveOpen has been issued, 2
        /// means the decoder reported live info. DoPlayTargetVD skips only status 1, so a device id
        /// appearing in several cells is opened once while its status is 1.
        /// </summary>
        Dictionary<string, int> dictLiveStatus = new Dictionary<string, int>();
        /// <summary>
        /// Read again from remote_setting before every snapshot; an empty value means no snapshot
        /// is taken.
        /// </summary>
        string strSnapshotRootPath_ = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer tSequence;
        private System.Windows.Forms.CustomTabControl tcLive;

        /// <summary>
        /// arr holds the screen index, layout id and user id, then optional remote flag, full-mode
        /// flag, saved position, top-most flag and TV wall monitor ids, in that order. When arr is
        /// non-empty its first three items are read without a length check. An empty array skips
        /// all setup after the language table. A layout with no mapped cameras shows a message and
        /// closes the form.
        /// </summary>
        public SequenceBarPage(string[] arr)
        {
            // Every page slot starts null, meaning no channels are open there.
            for (int i = 0; i < this.arrListVDChannelPlayTab.Length; i++)
            {
                this.arrListVDChannelPlayTab[i] = null;
            }
            dictLiveStatus.Clear();
            // With no default proxy, the HTTP checks in CheckifNeedCover connect to each device
            // directly.
            WebRequest.DefaultWebProxy = null;
            // Lets the form see Ctrl+S before the focused child control does, for Form_KeyDown.
            KeyPreview = true;

            CMS.Utility.Language lang = new CMS.Utility.Language();
            string appStartupPath = Application.StartupPath;
            ht = lang.LoadXML(appStartupPath, CMS.Utility.Language.Page.LiveMonitor);
            if (arr.Length > 0)
            {
                this.iScreenId = Convert.ToInt32(arr[0]);
                this.iLayoutSettingId_ = Convert.ToInt32(arr[1]);
                this.strUserId_ = arr[2];
                // Nothing further is built for a layout that has no mapped cameras.
                if (GetLayoutCameraCounts() > 0)
                {
                    //0: int screenId, 1: int layoutId, 2: string strUserId
                    if (arr.Length > 3)
                        this.bIsRemote_ = Convert.ToBoolean(arr[3]);
                    if (arr.Length > 4)
                        this.bIsFull_ = Convert.ToBoolean(arr[4]);
                    if (arr.Length > 5)
                        this.strWindowPos = arr[5];
                    if (arr.Length > 6)
                        this.bIsTopMost = Convert.ToBoolean(arr[6]);
                    if (arr.Length > 7)
                    {
                        this.strTVWallMonitorIDs = arr[7];
                    }

                    // The controls must exist before the title, tab pages and grids below are set
                    // up.
                    InitializeComponent();
                    this.Text = this.ht["SequencialViewTitle"].ToString();

                    // Both keys must exist in the TalraLix.exe configuration, because a
                    // missing key yields null.
                    ConnectionType_ = config.AppSettings.Settings["ConnectionType"].Value;
                    ConnectionHighType_ = config.AppSettings.Settings["ConnectionHighType"].Value;
                    // The order matters. PrepareTabPages needs the block names from GetScaleInfo,
                    // SetActiveTab needs the pages, and GetAllPlayCamInfo needs the page count and
                    // sizes. GetDirectDevices and GetOsdSetting supply data DoPlayTargetVD uses
                    // later.
                    GetDirectDevices();
                    GetScaleInfo();
                    PrepareTabPages();
                    GetOsdSetting();

                    // Full mode fills the chosen screen and writes an empty saved position for
                    // this user.
                    if (bIsFull_)
                    {
                        SetWindowPosition(iScreenId);
                        ResetPosSize();
                    }
                    else
                    {
                        this.FormBorderStyle = FormBorderStyle.Sizable;
                        this.WindowState = FormWindowState.Normal;
                        // A TV wall spans several monitors; Load repeats this placement when a
                        // saved position is also given.
                        if (this.strTVWallMonitorIDs != "")
                        {
                            OpenAsTVWall(this.strTVWallMonitorIDs);
                        }
                    }


                    // Created before any channel is built, because PrepareVD adds to it.
                    lstVDChannelPlay = new List<ChannelVDPlay>();

                    // SetActiveTab builds empty grids and hooks page changes but creates no
                    // decoder; Load opens the first pages.
                    SetActiveTab();
                    GetAllPlayCamInfo();

                    // The 1000 ms background timer is started only in Load; its Elapsed handler
                    // runs on a pool thread.
                    tCheckEMAP = new System.Timers.Timer(1000);
                    tCheckEMAP.Elapsed += tCheckEMAP_Elapsed;
                }
                else
                {
                    MessageBox.Show(this.ht["SequencialPrepareMsg"].ToString());
                    Close();
                }
            }
        }

        /// <summary>
        /// Places the form over the rectangle TVWallDisplay reports for the given monitor ids. The
        /// title bar height (client top on screen minus form top) is subtracted from the height, so
        /// a 2160-pixel wall with a 30-pixel title bar gives a form 2130 pixels tall.
        /// </summary>
        private void OpenAsTVWall(string strMonitorIDs)
        {
            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;

            TVWallDisplay.SetWindowPositionTVWall(strMonitorIDs, out x, out y, out width, out height);
            
            Rectangle clientArea  = this.RectangleToScreen(this.ClientRectangle);
            int titleHeight = clientArea.Top - this.Top;


            this.Height = height - titleHeight;
            this.Left = x;
            this.Top = y;
            this.Width = width;

        }

        /// <summary>
        /// Ctrl+S saves snapshots, and the key press is suppressed so no control receives it.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.S)
            {
                e.SuppressKeyPress = true;
                DoSnapshot();
            }
        }

        /// <summary>
        /// Reads snap_path from the first remote_setting row on the local host; if there is no row,
        /// the previous path is kept.
        /// </summary>
        private void DoGetSnapshotSetting()
        {
            string strQuerySnapshotPath = string.Format("SELECT * FROM remote_setting");
            DataTable dtSnapshotPath = da.GetRemoteInfoData(strQuerySnapshotPath, "127.0.0.1").Tables[0];
            if (dtSnapshotPath.Rows.Count > 0)
                strSnapshotRootPath_ = dtSnapshotPath.Rows[0]["snap_path"].ToString();
        }

        /// <summary>
        /// Saves one JPEG per channel in lstVDChannelPlay into a new folder under
        /// SequentialLiveView named by the current time. The list includes the preloaded next page
        /// as well as the shown one. Each file name is made of the device id, the device name and
        /// the ten-thousandths-of-a-second part of the time. A failed folder creation is only
        /// logged, and saving still goes on to that path.
        /// </summary>
        private void DoSnapshot()
        {
            DoGetSnapshotSetting();
            if (strSnapshotRootPath_ != "")
            {
                string strPath = strSnapshotRootPath_ + @"\SequentialLiveView\" + 
                    DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + @"\";
                if (!Directory.Exists(strPath))
                {
                    try
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
                for (int i = 0; i < this.lstVDChannelPlay.Count; i++)
                {
                    lstVDChannelPlay[i].DVObj.get_SaveCurrentImage(0, string.Format(@"{0}\{1}_{2}_{3}.jpg", strPath,
                        lstVDChannelPlay[i].strDeviceId, lstVDChannelPlay[i].drOriginChInfo["device_name"], DateTime.Now.ToString("ffff")), 0);
                }
            }
        }
        /// <summary>
        /// Attached in Load for windowed mode only; each resize event writes the position to the
        /// database unless the window is on a TV wall.
        /// </summary>
        private void SequenceBarPage_Resize(object sender, EventArgs e)
        {
            if (this.strTVWallMonitorIDs == "")
            {
                SetCurrentPosSize();
            }
        }

        /// <summary>
        /// Counts this layout's mapping rows; zero, or an empty result, makes the constructor show
        /// a message and close.
        /// </summary>
        private int GetLayoutCameraCounts()
        {
            int iChannelCount = 0;
            string strQuerySetting = string.Format("SELECT COUNT(*) FROM nvr_camera_mapping WHERE nvr_id='{0}'",
                iLayoutSettingId_);
            DataTable dtQuerySetting = da.GetInfoData(strQuerySetting).Tables[0];
            if (dtQuerySetting.Rows.Count > 0)
                iChannelCount = Convert.ToInt32(dtQuerySetting.Rows[0][0]);

            return iChannelCount;
        }

        /// <summary>
        /// Loads the three comma lists from the layout's nvr_setting row. Without a row the arrays
        /// stay null, and PrepareTabPages reads arrBlockName, so the layout needs a setting row. An
        /// empty column splits into a single empty item.
        /// </summary>
        private bool GetScaleInfo()
        {
            bool bResult = false;

            string strQuerySetting = string.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'",
                iLayoutSettingId_);
            DataTable dtQuerySetting = da.GetInfoData(strQuerySetting).Tables[0];
            if (dtQuerySetting.Rows.Count > 0)
            {
                DataRow drSetting = dtQuerySetting.Rows[0];
                bResult = true;

                try
                {
                    arrScaleNum = drSetting["play_path"].ToString().Split(',');
                    arrBlockName = drSetting["block_name"].ToString().Split(',');
                    arrBlockDuration = drSetting["block_duration"].ToString().Split(',');
                }
                catch (Exception ex)
                {
                    bResult = false;
                    Debug.WriteLine(ex.Message);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Adds one black tab page per block name, named by its index ("0", "1", ...) and titled
        /// with the name. arrScaleNum and arrBlockDuration must have at least as many entries as
        /// there are names.
        /// </summary>
        private void PrepareTabPages()
        {
            for (int i = 0; i < arrBlockName.Length; i++)
            {
                TabPage tabApp = new TabPage();
                tabApp.Name = i.ToString();
                tabApp.BackColor = Color.Black;
                tabApp.Text = arrBlockName[i];
                this.tcLive.Controls.Add(tabApp);
            }
        }

        DataTable dtDirectDevice = new DataTable();
        /// <summary>
        /// Loads the direct camera rows with their group and keys the table by DeviceId, so
        /// DoPlayTargetVD can use Rows.Contains and Find. Setting the key throws if DeviceId
        /// repeats or is null.
        /// </summary>
        private void GetDirectDevices()
        {
            string strQueryDeviceDTable = string.Format("SELECT * FROM privilege_device_camera_direct AS A LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id WHERE A.device_group_id != '' ORDER BY A.rowid ASC");
            dtDirectDevice = da.GetInfoData(strQueryDeviceDTable).Tables[0];

            DataColumn[] column = new DataColumn[1];
            column[0] = dtDirectDevice.Columns["DeviceId"];
            dtDirectDevice.PrimaryKey = column;
        }
        /// <summary>
        /// Sets fixed defaults, then replaces them from the user's display_config row if there is
        /// one. Colours are stored as hex without '#', e.g. "FFFFFF,A0A0A0,000000", and info as
        /// three integers. Each list needs at least three items, or the exception leaves the
        /// constructor.
        /// </summary>
        private void GetOsdSetting()
        {
            this.colorFont = ColorTranslator.FromHtml("#FFFFFF");
            this.colorTopGradient = ColorTranslator.FromHtml("#A0A0A0");
            this.colorBottomGradient = ColorTranslator.FromHtml("#000000");
            this.iTime = 1;
            this.iRate = 1;
            this.iResolution = 1;
            this.colorFontPTZ = ColorTranslator.FromHtml("#FFFFFF");
            this.colorTopGradientPTZ = ColorTranslator.FromHtml("#0000FF");
            this.colorBottomGradientPTZ = ColorTranslator.FromHtml("#0000FF");
            this.iTimePTZ = 1;
            this.iRatePTZ = 1;
            this.iResolutionPTZ = 1;


            // The user id is escaped before it is quoted into the query.
            string strSQL = "SELECT osd_colors, osd_info, ptz_osd_colors, ptz_osd_info FROM display_config WHERE user_id = '" + EscapeSqlValue(this.strUserId_) + "'";
            DataSet ds = da.GetInfoData(strSQL);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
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
        }

        /// <summary>
        /// Doubles backslashes first, then puts a backslash before each single quote, so O'Neil
        /// becomes O\'Neil. In the other order, the backslash just added before a quote would be
        /// doubled too. Null becomes an empty string.
        /// </summary>
        private static string EscapeSqlValue(string strValue)
        {
            if (strValue == null)
                return "";
            return strValue.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void SearchControl(Control Ctrl)
        {
            foreach (Control c in Ctrl.Controls)
            {
                _PropertyInfo.SetValue(c, true, null);
                if (c.HasChildren)
                    SearchControl(c);
                else
                    break;
            }
        }

        /// <summary>
        /// Fills the working area (the screen minus taskbars) of AllScreens[iScreenID]; the index
        /// must name an existing screen.
        /// </summary>
        private void SetWindowPosition(int iScreenID)
        {
            Screen screen = System.Windows.Forms.Screen.AllScreens[iScreenID];
            this.Left = screen.WorkingArea.Left;
            this.Top = screen.WorkingArea.Top;

            this.Width = screen.WorkingArea.Width;
            this.Height = screen.WorkingArea.Height;
        }
        /// <summary>
        /// Reads mousehover from the first selections row at strSelectionIp_:strSelectionPort_ and
        /// reports whether it differs from the previous poll; with no row, the last value is kept.
        /// iShowHintIndex is always 0, and the result is true whenever the avmediaserver query
        /// returns a table.
        /// </summary>
        private bool GetCurrentSelections(out bool bNeedChangeHover, out int iShowHintIndex)
        {
            bool bIsResult = false;
            bNeedChangeHover = false;
            iShowHintIndex = 0;

            string strSQL = string.Format("SELECT * FROM avmediaserver");
            DataTable checkDataTable = da.GetInfoData(strSQL).Tables[0];
            if (checkDataTable.Rows.Count < 0)
                return false;
            else
                bIsResult = true;

            strSQL = string.Format("SELECT * FROM selections");
            checkDataTable = da.GetRemoteInfoData(strSQL, strSelectionIp_, strSelectionPort_).Tables[0];
            if (checkDataTable.Rows.Count > 0)
            {
                DataRow drStatus = checkDataTable.Rows[0];
                strCurrentHoverDeviceId = drStatus["mousehover"].ToString();
            }
            if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                bNeedChangeHover = true;
            // Stores this value so the next poll reports a change only if the hover moves again.
            strPreHoverDeviceId = strCurrentHoverDeviceId;
            return bIsResult;
        }

        /// <summary>
        /// Fires every 1000 ms on a pool thread and runs the hover check and then the backup check
        /// under syncRoot, so page building on the UI thread cannot interleave with them.
        /// </summary>
        private System.Timers.Timer tCheckEMAP;
        private void tCheckEMAP_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (syncRoot)
            {
                DoCheckLive();
                DoCheckBackupMappingLive();
            }
        }

        /// <summary>
        /// Opens a page's channels in list order under syncRoot, so a timer check cannot change
        /// backup flags in the middle of an open.
        /// </summary>
        private void DoPlayListCh(List<ChannelVDPlay> lstTargetCh)
        {
            lock (syncRoot)
            {
                for (int i = 0; i < lstTargetCh.Count; i++)
                {
                    ChannelVDPlay cvdp = lstTargetCh[i];
                    DoPlayTargetVD(cvdp);
                }
            }
        }
        /// <summary>
        /// Configures a channel's decoder and starts its live stream. It does nothing if the device
        /// id has status 1 or bNeedPlay is false. After LiveOpen, bNeedPlay is cleared and the
        /// status stays 1 until live info arrives or the page is closed. The backup row is used
        /// when bIsPlayBackup is set and a backup row exists; otherwise the original row is used.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp)
        {
            // A device seen for the first time is free to open.
            if (!dictLiveStatus.ContainsKey(cvdp.strDeviceId))
            {
                dictLiveStatus[cvdp.strDeviceId] = 0;
            }
            if (dictLiveStatus[cvdp.strDeviceId] != 1)
            {
                AxVideoDecoderObj vdobj = cvdp.DVObj;
                DataRow drConnectionInfo = cvdp.drOriginChInfo;
                if (cvdp.bNeedPlay)
                {
                    if (cvdp.bIsPlayBackup)
                    {
                        if (cvdp.drBackupChInfo != null)
                            drConnectionInfo = cvdp.drBackupChInfo;
                    }
                    else
                    {
                        // Playing the original row again ends the channel's pending return from
                        // backup.
                        if (lstNeedGoBack.Contains(cvdp))
                            lstNeedGoBack.Remove(cvdp);
                    }


                    string strStreamingType = ConnectionType_;
                    string strTitle = cvdp.strDeviceName;
                    // chNum comes from SourceCh. The decoder's channel index is one lower and
                    // never below zero, so "/ch1" gives 0 and "/ch0" also gives 0.
                    int chNum = GetDevicChNum(drConnectionInfo);
                    int iMultiChnNum = chNum - 1;
                    if (iMultiChnNum < 0)
                        iMultiChnNum = 0;

                    // The streaming type starts from the configured ConnectionType, and a
                    // StreamingState that is neither empty nor "0" overrides it.
                    if (drConnectionInfo["StreamingState"].ToString() != "" && drConnectionInfo["StreamingState"].ToString() != "0")
                        strStreamingType = drConnectionInfo["StreamingState"].ToString();

                    // TCP and UDP are kept as they are. Any other type becomes TCP for
                    // non-multicast devices. Multicast devices get MULTICAST, unless the config
                    // says MULTICAST_QUICK, the channel is not on backup and the row has a PC
                    // multicast address and port; in that case those are set and the type is kept.
                    // For example, config MULTICAST_QUICK with multicastIp_pc "0" gives MULTICAST.
                    if (strStreamingType != "TCP" && strStreamingType != "UDP")
                    {
                        if (drConnectionInfo["is_multicast"].ToString() == "1")
                        {
                            if (ConnectionType_ == "MULTICAST_QUICK" && !cvdp.bIsPlayBackup)
                            {
                                if (drConnectionInfo["multicastIp_pc"].ToString() != "0" && drConnectionInfo["multicastPort_pc"].ToString() != "0")
                                    vdobj.get_SetIPPort(0, 0, drConnectionInfo["multicastIp_pc"].ToString(), Convert.ToInt32(drConnectionInfo["multicastPort_pc"].ToString()));
                                else
                                    strStreamingType = "MULTICAST";
                            }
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

                    // The resolution defaults to D1, and a ScaledStreamingState that is neither
                    // empty nor "0" overrides it. D1 selects mobile path 0; any other value
                    // selects 1.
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

                    // TCP uses a PC or mobile path chosen by resolution, while other types always
                    // use the PC path. The path is only passed to the decoder for multicast
                    // devices whose group is not the one tested below.
                    if (strStreamingType == "TCP")
                        cvdp.uRTSPPath = GetDeviceRTSPPathFromResolution(drConnectionInfo, strCurrentRes);
                    else
                        cvdp.uRTSPPath = GetDeviceRTSPPath(drConnectionInfo, this.iTotalChs);

                    int iChnValue = GetDevicChNum(drConnectionInfo);
                    if (drConnectionInfo["device_group_id"].ToString() != "78")
                    {
                        vdobj.get_SetResolution(0, strCurrentRes);
                        if (drConnectionInfo["is_multicast"].ToString() == "1")
                        {
                            Debug.WriteLine(string.Format("Sequential LiveMonitor: RTSP -> {0}", cvdp.uRTSPPath.ToString()));
                            vdobj.get_SetRtspPath(0, cvdp.uRTSPPath.ToString());
                        }
                    }

                    vdobj.OnLButtonUp += new AxVideoDecoderLib._IVideoDecoderObjEvents_OnLButtonUpEventHandler(this.vdobj_OnLButtonUp);
                    // OnLiveInfo updates dictLiveStatus and shows a notice image when the device
                    // refuses more logins.
                    vdobj.OnLiveInfo += new AxVideoDecoderLib._IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobj_OnLiveInfo);
                    vdobj.get_SetSingleChannel(0, GetDevicChNum(drConnectionInfo));
                    vdobj.get_SetLiveConfig(0, 0, 1, 0, 0);//hide watermark
                    if (strStreamingType == "TCP")
                        vdobj.get_SetLiveConfig(0, 2, 1, 0, 0);//use mobile buffer

                    // The cover setting comes from CheckifNeedCover's cached answer for the device
                    // address and is set only for a non-zero channel.
                    if (iChnValue != 0)
                    {
                        if (cvdp.bCoverNeedShowLive)
                            vdobj.get_SetLiveConfig(0, 3, 1, 0, 0);
                        else
                            vdobj.get_SetLiveConfig(0, 3, 0, 0, 0);//cover hide
                    }

                    // The status is set before LiveOpen, so another cell with the same device id
                    // is skipped until this one is closed or reports live info.
                    dictLiveStatus[cvdp.strDeviceId] = 1;

                    // A whole NVR (is_NVR with channel 0) gets a title and OSD colours per
                    // channel: "Name: Gate" with device_channels 4 gives the titles "Name: Gate_1"
                    // to "Name: Gate_4". Any other device gets one set on its channel index.
                    if (!(drConnectionInfo["is_NVR"].ToString() == "1" && iChnValue == 0))
                    {
                        vdobj.get_SetRGBColor(iMultiChnNum, 1, colorFont.R, colorFont.G, colorFont.B);

                        vdobj.get_SetRGBColor(iMultiChnNum, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);

                        vdobj.get_SetRGBColor(iMultiChnNum, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);

                        vdobj.get_SetLiveConfig(iMultiChnNum, 1, iTime, 0, 0);
                        vdobj.get_SetLiveConfig(iMultiChnNum, 6, iRate, 0, 0);
                        vdobj.get_SetLiveConfig(iMultiChnNum, 7, iResolution, 0, 0);
                    }
                    else
                    {
                        for (int chn = int.Parse(drConnectionInfo["device_channels"].ToString()), i = 0; i < chn; i++)
                        {
                            vdobj.get_SetChannelTitle(i, strTitle + "_" + (i + 1));
                            vdobj.get_SetRGBColor(i, 1, colorFont.R, colorFont.G, colorFont.B);

                            vdobj.get_SetRGBColor(i, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);

                            vdobj.get_SetRGBColor(i, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);

                            vdobj.get_SetLiveConfig(i, 1, iTime, 0, 0);
                            vdobj.get_SetLiveConfig(i, 6, iRate, 0, 0);
                            vdobj.get_SetLiveConfig(i, 7, iResolution, 0, 0);
                        }
                    }
                    // Direct devices flagged is_PTZ replace those OSD colours and flags with the
                    // PTZ set on the same channel index.
                    if (dtDirectDevice.Rows.Contains(drConnectionInfo["device_id"]))
                    {
                        DataRow dr = dtDirectDevice.Rows.Find(drConnectionInfo["device_id"]);
                        if (dr["is_PTZ"].ToString() == "1")
                        {
                            vdobj.get_SetRGBColor(iMultiChnNum, 0, 0, 0, 255);
                            vdobj.get_SetRGBColor(iMultiChnNum, 1, colorFontPTZ.R, colorFontPTZ.G, colorFontPTZ.B);
                            vdobj.get_SetRGBColor(iMultiChnNum, 2, colorTopGradientPTZ.R, colorTopGradientPTZ.G, colorTopGradientPTZ.B);
                            vdobj.get_SetRGBColor(iMultiChnNum, 3, colorBottomGradientPTZ.R, colorBottomGradientPTZ.G, colorBottomGradientPTZ.B);

                            vdobj.get_SetLiveConfig(iMultiChnNum, 1, iTimePTZ, 0, 0);
                            vdobj.get_SetLiveConfig(iMultiChnNum, 6, iRatePTZ, 0, 0);
                            vdobj.get_SetLiveConfig(iMultiChnNum, 7, iResolutionPTZ, 0, 0);
                        }
                    }

                    Debug.WriteLine("[SEQUENCE] Opening " + drConnectionInfo["device_name"].ToString());
                    // Opens the stream with the row's address, port and credentials; SourcePort
                    // must convert to an integer.
                    vdobj.get_LiveOpen(0, drConnectionInfo["SourceIp"].ToString(), Convert.ToInt32(drConnectionInfo["SourcePort"]), drConnectionInfo["SourceUserId"].ToString(), drConnectionInfo["SourceUserPw"].ToString());
                    cvdp.bNeedPlay = false;
                }
            }
        }

        /// <summary>
        /// Finds the channel whose device id equals the decoder's Name, which PrepareVD sets from
        /// deviceId. Then, on the UI thread, it hides the decoder and shows a zoomed notice image
        /// on its panel. The too-many-users image is used when the status text contains "Too many
        /// user login", and the video-loss image otherwise.
        /// </summary>
        private void DoRemoveVDObj(AxVideoDecoderObj vdobj, string strStatus)
        {
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(cvdp => cvdp.strDeviceId == vdobj.Name);
            UIThreadWork(this, () =>
            {
                vdobj.Visible = false;
                if (strStatus.Contains("Too many user login"))
                {
                    cvd.pVD.BackgroundImage = Properties.Resources.too_many_users;
                }
                else
                {
                    cvd.pVD.BackgroundImage = Properties.Resources.vloss;
                }
                cvd.pVD.BackgroundImageLayout = ImageLayout.Zoom;
            });
        }
        private void vdobj_OnLButtonUp(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e)
        {

        }

        /// <summary>
        /// Any live info moves the device to status 2, which lets DoPlayTargetVD open it again; the
        /// sender's Name is the device id.
        /// </summary>
        private void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            dictLiveStatus[(sender as AxVideoDecoderObj).Name] = 2;
            if (e.theInfo.Contains("Too many user login"))
                DoRemoveVDObj(sender as AxVideoDecoderObj, e.theInfo);
        }

        /// <summary>
        /// Repaints the cell borders only on the poll where the hovered device id changed.
        /// </summary>
        private void DoCheckLive()
        {
            bool bNeedChangeHover = false;
            int iShowHintIndex = 0;
            bool bResult = GetCurrentSelections(out bNeedChangeHover, out iShowHintIndex);

            if (bResult)
            {
                if (bNeedChangeHover)
                    DoChangeChannelBorder(strCurrentHoverDeviceId);
            }
        }

        /// <summary>
        /// Set while DoCheckBackupMappingLive runs; a call that finds it set returns at once.
        /// </summary>
        bool bIsCheckingMappCh = false;
        /// <summary>
        /// Sum of page sizes, added to by SetActiveTab and GetAllPlayCamInfo and passed to
        /// GetDeviceRTSPPath.
        /// </summary>
        int iTotalChs = 0;
        /// <summary>
        /// Channels currently switched to their backup device.
        /// </summary>
        List<ChannelVDPlay> lstBackupPlayCh = new List<ChannelVDPlay>();
        /// <summary>
        /// Channels whose device has lost its backup mapping and should play the original again.
        /// DoPlayTargetVD removes a channel from this list once it opens it on the original row.
        /// </summary>
        List<ChannelVDPlay> lstNeedGoBack = new List<ChannelVDPlay>();
        /// <summary>
        /// Works in three passes. First, each mapped camera of this layout with a back_id other
        /// than "0", whose channel is not yet on a backup, gets the backup row and is flagged to
        /// play from it. Second, each backup channel whose device's back_id is "0" again is flagged
        /// to play the original and queued in lstNeedGoBack. Third, queued channels are taken out
        /// of lstBackupPlayCh.
        /// </summary>
        private void DoCheckBackupMappingLive()
        {
            if (!bIsCheckingMappCh)
            {
                bIsCheckingMappCh = true;
                string strSQL = string.Format("SELECT * FROM nvr_camera_mapping AS A LEFT JOIN avmediaserver AS B ON A.device_id = B.DeviceId WHERE A.nvr_id='{0}' AND B.back_id != '0'", iLayoutSettingId_);
                DataTable dtWithMappCh = da.GetInfoData(strSQL).Tables[0];
                if (dtWithMappCh.Rows.Count > 0)
                {
                    for (int i = 0; i < dtWithMappCh.Rows.Count; i++)
                    {
                        DataRow dr = dtWithMappCh.Rows[i];
                        // Only channels not already on a backup (strDeviceBackupId "0") are
                        // switched, so later polls do not switch the same channel again.
                        if (lstVDChannelPlay.Where(cv => cv.strDeviceId == dr["DeviceId"].ToString() && cv.strDeviceBackupId == "0").Count() > 0)
                        {
                            string strOriginId = dr["DeviceId"].ToString();
                            string strBackupId = dr["back_id"].ToString();
                            strSQL = string.Format("SELECT * FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id WHERE A.DeviceId = '{0}'", strBackupId);
                            DataTable dtBackupInfo = da.GetInfoData(strSQL).Tables[0];
                            if (dtBackupInfo.Rows.Count > 0)
                            {
                                DataRow drBackupCam = dtBackupInfo.Rows[0];
                                // Find takes the first channel with this device id.
                                ChannelVDPlay cvp = lstVDChannelPlay.Find(cvp2 => cvp2.strDeviceId == strOriginId);
                                cvp.strDeviceBackupId = strBackupId;
                                cvp.drBackupChInfo = drBackupCam;
                                cvp.bNeedPlay = true;
                                cvp.bIsPlayBackup = true;
                                lstBackupPlayCh.Add(cvp);
                            }
                        }
                    }
                }

                //Check Error backup cams
                for (int i = 0; i < lstBackupPlayCh.Count; i++)
                {
                    strSQL = string.Format("SELECT * FROM avmediaserver WHERE DeviceId='{0}' AND back_id='0'", lstBackupPlayCh[i].strDeviceId);
                    DataTable dtBackupInfo = da.GetInfoData(strSQL).Tables[0];
                    if (dtBackupInfo.Rows.Count > 0)
                    {
                        if (!lstNeedGoBack.Contains(lstBackupPlayCh[i]))
                            lstNeedGoBack.Add(lstBackupPlayCh[i]);
                        lstBackupPlayCh[i].bNeedPlay = true;
                        lstBackupPlayCh[i].bIsPlayBackup = false;
                        lstBackupPlayCh[i].strDeviceBackupId = "0";
                    }
                }

                for (int i = 0; i < lstNeedGoBack.Count; i++)
                {
                    if (lstBackupPlayCh.Contains(lstNeedGoBack[i]))
                        lstBackupPlayCh.Remove(lstNeedGoBack[i]);
                }

                bIsCheckingMappCh = false;
            }
        }


        /// <summary>
        /// On the tab control's thread, the hovered device's panel gets a 3-pixel red padding that
        /// frames its decoder. Every other panel turns white with no padding, so its docked decoder
        /// covers it.
        /// </summary>
        private void DoChangeChannelBorder(string strCurrentHover)
        {

            UIThreadWork(tcLive, () =>
            {
                for (int i = 0; i < this.lstVDChannelPlay.Count; i++)
                {
                    ChannelVDPlay cvp = lstVDChannelPlay[i];

                    if (cvp.strDeviceId == strCurrentHover)
                    {
                        cvp.pVD.Padding = new Padding(3);
                        cvp.pVD.BackColor = Color.Red;
                    }
                    else
                    {
                        cvp.pVD.BackColor = Color.White;
                        cvp.pVD.Padding = new Padding(0);
                    }
                }
            });
        }

        /// <summary>
        /// From another thread the work is queued with BeginInvoke and the caller continues without
        /// waiting; on the control's own thread it runs at once.
        /// </summary>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code();
        }


        /// <summary>
        /// Returns this layout's mapping rows joined with device, additional and group data, in
        /// rowid order. It is limited to iCount rows from offset iStartIndex, so (4, 9) gives rows
        /// five to thirteen. A start of -1 or a count of 0 or less returns all rows.
        /// </summary>
        private DataTable GetSpecificData(int iStartIndex, int iCount)
        {
            string strCondition = "";
            if (iStartIndex != -1 && iCount > 0)//ignore sequence layout of multiple screen
                strCondition = string.Format("LIMIT {0},{1}", iStartIndex.ToString(), iCount.ToString());

            string strQuerySetting = string.Format("SELECT * FROM nvr_camera_mapping AS Mapp LEFT JOIN avmediaserver AS A ON Mapp.device_id = A.DeviceId LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_additional AS C ON B.device_id = C.device_id LEFT JOIN privilege_device_group AS D ON B.device_group_id = D.device_group_id WHERE Mapp.nvr_id='{1}' ORDER BY Mapp.rowid ASC {0}", strCondition, iLayoutSettingId_.ToString());
            return da.GetInfoData(strQuerySetting).Tables[0];
        }

        private void SetLayoutByPreSetting()
        {
            lock (syncRoot)
            {
                SuspendLayout();
                int dataIndex = 0;
                for (int tab = 0; tab < this.tcLive.TabPages.Count; tab++)
                {
                    List<ChannelVDPlay> lstThisTab = new List<ChannelVDPlay>();
                    TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
                    tableLayoutPanel.BackColor = Color.Black;
                    tableLayoutPanel.Dock = DockStyle.Fill;
                    tableLayoutPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                    tableLayoutPanel.Margin = new Padding(0);

                    int scaleTypeX = 1;
                    int scaleTypeY = 1;
                    int scaleNum = Convert.ToInt32(arrScaleNum[tab]);
                    if (scaleNum == 16)
                    {
                        scaleTypeX = 4;
                        scaleTypeY = 4;
                    }
                    else if (scaleNum == 12)
                    {
                        scaleTypeX = 4;
                        scaleTypeY = 3;
                    }
                    else if (scaleNum == 9)
                    {
                        scaleTypeX = 3;
                        scaleTypeY = 3;
                    }
                    else if (scaleNum == 6)
                    {
                        scaleTypeX = 3;
                        scaleTypeY = 2;
                    }
                    else if (scaleNum == 4)
                    {
                        scaleTypeX = 2;
                        scaleTypeY = 2;
                    }
                    tableLayoutPanel.ColumnCount = scaleTypeX;
                    for (int x = 0; x < scaleTypeX; x++)
                        tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100 / (float)scaleTypeX));

                    tableLayoutPanel.RowCount = scaleTypeY;
                    for (int y = 0; y < scaleTypeY; y++)
                        tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100 / (float)scaleTypeY));
                    this.tcLive.TabPages[tab].Controls.Add(tableLayoutPanel);


                    DataTable dataTable = GetSpecificData(dataIndex, scaleNum);
                    dataIndex = dataIndex + scaleNum;
                    this.iTotalChs += scaleNum;
                    int rowIndex = 0;
                    for (int y = 0; y < scaleTypeY; y++)
                    {
                        for (int x = 0; x < scaleTypeX; x++)
                        {
                            try
                            {
                                DataRow dr = dataTable.Rows[rowIndex];
                                Panel pnDisplay = new Panel();
                                pnDisplay.Dock = DockStyle.Fill;
                                pnDisplay.Margin = new Padding(0);
                                pnDisplay.BackColor = Color.Black;
                                tableLayoutPanel.Controls.Add(pnDisplay, x, y);

                                if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                                {
                                    AxVideoDecoderObj axVD = new AxVideoDecoderObj();
                                    ((System.ComponentModel.ISupportInitialize)(axVD)).BeginInit();
                                    axVD.Margin = new Padding(0);
                                    axVD.Dock = DockStyle.Fill;
                                    pnDisplay.Controls.Add(axVD);
                                    ((System.ComponentModel.ISupportInitialize)(axVD)).EndInit();

                                    ChannelVDPlay cvp = new ChannelVDPlay();
                                    cvp.pVD = pnDisplay;
                                    cvp.drOriginChInfo = dr;
                                    cvp.strDeviceBackupId = "0";
                                    cvp.iTableX = x;
                                    cvp.iTableY = y;

                                    cvp.iChannel = GetDevicChNum(dr);
                                    cvp.strDeviceId = dr["DeviceId"].ToString();
                                    string strName = "";
                                    if (dr["mapping_ch_id"].ToString() != "-1")
                                        strName = string.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());
                                    cvp.strDeviceName = string.Format("{0}Name: {1}", strName, dr["device_name"].ToString());
                                    if (dr["device_args"] != DBNull.Value)
                                        cvp.strStreamSource = dr["device_args"].ToString();
                                    cvp.bNeedPlay = true;
                                    cvp.bIsPlayBackup = false;
                                    cvp.DVObj = axVD;
                                    cvp.DVObj.Name = dr["deviceId"].ToString();
                                    CheckifNeedCover(cvp);
                                    lstVDChannelPlay.Add(cvp);
                                    lstThisTab.Add(cvp);
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.Message);
                                Debug.WriteLine(ex.Source);
                                Debug.WriteLine(ex.StackTrace);
                            }
                            rowIndex++;
                        }
                    }
                    arrListVDChannelPlayTab[tab] = lstThisTab;
                }
                ResumeLayout(false);
            }
        }
        /// <summary>
        /// Pages take consecutive slices of the mapping in rowid order, so play_path "4,9" gives
        /// page 0 rows 0 to 3 and page 1 rows 4 to 12. The list index equals the page index, which
        /// PrepareVD relies on.
        /// </summary>
        private void GetAllPlayCamInfo()
        {
            int dataIndex = 0;
            for (int tab = 0; tab < this.tcLive.TabPages.Count; tab++)
            {
                int scaleNum = Convert.ToInt32(arrScaleNum[tab]);
                DataTable dataTable = GetSpecificData(dataIndex, scaleNum);
                dataIndex = dataIndex + scaleNum;
                this.iTotalChs += scaleNum;
                ltPlayCamInfo.Add(dataTable);
            }
        }
        /// <summary>
        /// For each page, adds a grid sized from its camera count and fills every cell with a black
        /// placeholder panel named "x_y", which PrepareVD later removes by that name. Counts map to
        /// columns by rows: 16 gives 4x4, 12 gives 4x3, 9 gives 3x3, 6 gives 3x2, 4 gives 2x2, and
        /// any other count gives 1x1.
        /// </summary>
        private void SetActiveTab()
        {
            lock (syncRoot)
            {
                SuspendLayout();
                int dataIndex = 0;
                for (int tab = 0; tab < this.tcLive.TabPages.Count; tab++)
                {
                    List<ChannelVDPlay> lstThisTab = new List<ChannelVDPlay>();
                    TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
                    tableLayoutPanel.BackColor = Color.Black;
                    tableLayoutPanel.Dock = DockStyle.Fill;
                    tableLayoutPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                    tableLayoutPanel.Margin = new Padding(0);

                    int scaleTypeX = 1;
                    int scaleTypeY = 1;
                    int scaleNum = Convert.ToInt32(arrScaleNum[tab]);
                    if (scaleNum == 16)
                    {
                        scaleTypeX = 4;
                        scaleTypeY = 4;
                    }
                    else if (scaleNum == 12)
                    {
                        scaleTypeX = 4;
                        scaleTypeY = 3;
                    }
                    else if (scaleNum == 9)
                    {
                        scaleTypeX = 3;
                        scaleTypeY = 3;
                    }
                    else if (scaleNum == 6)
                    {
                        scaleTypeX = 3;
                        scaleTypeY = 2;
                    }
                    else if (scaleNum == 4)
                    {
                        scaleTypeX = 2;
                        scaleTypeY = 2;
                    }
                    // Each column and row gets an equal percentage, e.g. three columns at 33.33%
                    // each.
                    tableLayoutPanel.ColumnCount = scaleTypeX;
                    for (int x = 0; x < scaleTypeX; x++)
                        tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100 / (float)scaleTypeX));

                    tableLayoutPanel.RowCount = scaleTypeY;
                    for (int y = 0; y < scaleTypeY; y++)
                        tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100 / (float)scaleTypeY));
                    this.tcLive.TabPages[tab].Controls.Add(tableLayoutPanel);

                    
                    DataTable dataTable = GetSpecificData(dataIndex, scaleNum);
                    dataIndex = dataIndex + scaleNum;
                    this.iTotalChs += scaleNum;
                    int rowIndex = 0;
                    for (int y = 0; y < scaleTypeY; y++)
                    {
                        for (int x = 0; x < scaleTypeX; x++)
                        {
                            try
                            {
                                Panel pnDisplay = new Panel();
                                pnDisplay.Name = x + "_" + y;
                                pnDisplay.Dock = DockStyle.Fill;
                                pnDisplay.Margin = new Padding(0);
                                pnDisplay.BackColor = Color.Black;
                                tableLayoutPanel.Controls.Add(pnDisplay, x, y);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.Message);
                                Debug.WriteLine(ex.Source);
                                Debug.WriteLine(ex.StackTrace);
                            }
                            rowIndex++;
                        }
                    }
                }
                ResumeLayout(false);
            }
            // The last page is selected before the handler is attached, so building the grids
            // starts no playback. SelectTab(0) in Load then changes the index, which fires the
            // handler and opens pages 0 and 1 (a single page: Load calls the handler itself).
            tcLive.SelectTab(this.tcLive.TabPages.Count - 1);
            tcLive.SelectedIndexChanged +=
                                new System.EventHandler(this.tcLive_SelectedIndexChanged);
        }
        /// <summary>
        /// Builds the decoders for one page from its cached rows, cell by cell in row-major order,
        /// and records them as the page's open list, which it returns for DoPlayListCh. A cell
        /// whose row has device_id "0" or no group is left empty. When the page has fewer rows than
        /// cells, the row lookup throws before the placeholder is removed, so that cell keeps its
        /// black placeholder.
        /// </summary>
        public List<ChannelVDPlay> PrepareVD(int tabIndex)
        {
            lock (syncRoot)
            {
                List<ChannelVDPlay> lstThisTab = new List<ChannelVDPlay>();
                int rowIndex = 0;
                for (int y = 0; y < (this.tcLive.TabPages[tabIndex].Controls[0] as TableLayoutPanel).RowCount; y++)
                {
                    for (int x = 0; x < (this.tcLive.TabPages[tabIndex].Controls[0] as TableLayoutPanel).ColumnCount; x++)
                    {
                        try
                        {
                            DataRow dr = ltPlayCamInfo[tabIndex].Rows[rowIndex];
                            // Removes the placeholder, or a panel from an earlier build, by its
                            // "x_y" name so the grid position is free.
                            this.tcLive.TabPages[tabIndex].Controls[0].Controls.RemoveByKey(x + "_" + y);
                            Panel pnDisplay = (Panel)(this.tcLive.TabPages[tabIndex].Controls[0] as TableLayoutPanel).GetControlFromPosition(x, y);
                            if (pnDisplay == null)
                                pnDisplay = new Panel();
                            else
                                pnDisplay.Controls.Clear();
                            pnDisplay.Name = x + "_" + y;
                            pnDisplay.Dock = DockStyle.Fill;
                            pnDisplay.Margin = new Padding(0);
                            pnDisplay.BackColor = Color.Black;

                            if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                            {
                                AxVideoDecoderObj axVD = new AxVideoDecoderObj();
                                ((System.ComponentModel.ISupportInitialize)(axVD)).BeginInit();
                                axVD.Margin = new Padding(0);
                                axVD.Dock = DockStyle.Fill;
                                pnDisplay.Controls.Add(axVD);
                                ((System.ComponentModel.ISupportInitialize)(axVD)).EndInit();

                                ChannelVDPlay cvp = new ChannelVDPlay();
                                cvp.pVD = pnDisplay;
                                cvp.drOriginChInfo = dr;
                                cvp.strDeviceBackupId = "0";
                                cvp.iTableX = x;
                                cvp.iTableY = y;

                                cvp.iChannel = GetDevicChNum(dr);
                                cvp.strDeviceId = dr["DeviceId"].ToString();
                                string strName = "";
                                if (dr["mapping_ch_id"].ToString() != "-1")
                                    strName = string.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());
                                cvp.strDeviceName = string.Format("{0}Name: {1}", strName, dr["device_name"].ToString());
                                if (dr["device_args"] != DBNull.Value)
                                    cvp.strStreamSource = dr["device_args"].ToString();
                                cvp.bNeedPlay = true;
                                cvp.bIsPlayBackup = false;
                                cvp.DVObj = axVD;
                                cvp.DVObj.Name = dr["deviceId"].ToString();
                                // Checks the device's cover setting over HTTP before playing; on
                                // the UI thread this can wait about a second for each address not
                                // yet cached.
                                CheckifNeedCover(cvp);
                                lstVDChannelPlay.Add(cvp);
                                lstThisTab.Add(cvp);
                                (this.tcLive.TabPages[tabIndex].Controls[0] as TableLayoutPanel).Controls.Add(pnDisplay, x, y);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                            Debug.WriteLine(ex.Source);
                            Debug.WriteLine(ex.StackTrace);
                        }
                        rowIndex++;
                    }
                }
                // tcLive_SelectedIndexChanged closes the channels recorded here once the page is
                // neither shown nor kept as next.
                arrListVDChannelPlayTab[tabIndex] = lstThisTab;
                return lstThisTab;
            }
        }
        

        /// <summary>
        /// Asks the device's Login.cgi for a Supervisor-Covert-Unlock line and sets
        /// bCoverNeedShowLive true only when its value is exactly "ON". The answer is cached per
        /// "ip:port" for the life of the form, including a false answer from a timeout or error, so
        /// each address is asked once.
        /// </summary>
        public void CheckifNeedCover(ChannelVDPlay cvp)
        {
            string strTestAddress = string.Format("{0}:{1}", cvp.drOriginChInfo["SourceIp"].ToString(), cvp.drOriginChInfo["SourcePort"].ToString());
            if (!this.htCheckedUriStatus.ContainsKey(strTestAddress))
            {
                string strResult = "OFF";
                bool bResult;
                HttpWebResponse httpWebResponse = null;
                try
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    string strLoginSupervisor = string.Format("http://{0}/cgi-bin/guest/Login.cgi", strTestAddress);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strLoginSupervisor);
                    // GetResponse waits at most 1000 ms.
                    request.Timeout = 1000;
                    request.KeepAlive = false;
                    request.Method = "GET";
                    request.Credentials = new NetworkCredential(cvp.drOriginChInfo["SourceUserId"].ToString(), cvp.drOriginChInfo["SourceUserPw"].ToString());
                    httpWebResponse = (HttpWebResponse)request.GetResponse();
                    StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                    string strResponse = reader.ReadToEnd();
                    if (strResponse != "")
                    {
                        string[] arrResult = strResponse.Split('\n');
                        for (int i = 0; i < arrResult.Length; i++)
                        {
                            // The value is the text after the '=', so
                            // "Supervisor-Covert-Unlock=ON" gives ON.
                            if (arrResult[i].Contains("Supervisor-Covert-Unlock="))
                            {
                                strResult = arrResult[i].Split('=')[1];
                                break;
                            }
                        }
                    }
                    httpWebResponse.Close();
                }
                catch (Exception ex)
                {
                    // A failed read leaves the response open; it is closed here.
                    if (httpWebResponse != null)
                        httpWebResponse.Close();
                    Debug.WriteLine(string.Format("===== {0}", ex.Message));
                    Debug.WriteLine(string.Format("===== {0}", ex.Source));
                    Debug.WriteLine(string.Format("===== {0}", ex.StackTrace));
                }

                if (strResult == "ON")
                    bResult = true;
                else
                    bResult = false;
                this.htCheckedUriStatus.Add(strTestAddress, bResult);
            }
            cvp.bCoverNeedShowLive = Convert.ToBoolean(this.htCheckedUriStatus[strTestAddress]);
        }
        private Hashtable htCheckedUriStatus = new Hashtable();

        /// <summary>
        /// Strips "/ch" from SourceCh and converts the rest, so "/ch3" gives 3 and "2" gives 2; an
        /// empty or non-numeric remainder throws.
        /// </summary>
        private int GetDevicChNum(DataRow dr)
        {
            return Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", ""));
        }


        /// <summary>
        /// Builds the path ending in /live/video/h264/pc/chN for D1 and for any unknown resolution,
        /// and the /mobile/ variant for CIF. For example, CIF with SourceCh "/ch2" ends in
        /// /live/video/h264/mobile/ch2.
        /// </summary>
        private Uri GetDeviceRTSPPathFromResolution(DataRow drDeviceInfo, string strRes)
        {
            int chNum = GetDevicChNum(drDeviceInfo);
            Uri uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}",
                                        drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            if (strRes == "D1")
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}",
                                        drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            else if (strRes == "CIF")
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/mobile/ch{2}",
                                        drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            return uRTSPPath;
        }
        /// <summary>
        /// Builds the PC stream path from the row's address, port and channel number.
        /// </summary>
        private Uri GetDeviceRTSPPath(DataRow drDeviceInfo, int iChannels)
        {
            int chNum = GetDevicChNum(drDeviceInfo);
            return new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}",
                                        drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
        }
        private Uri DeviceRTSPPath(DataRow drDeviceInfo)
        {
            string strIP = drDeviceInfo["SourceIp"].ToString();
            string strPort = drDeviceInfo["SourcePort"].ToString();
            int chNum = GetDevicChNum(drDeviceInfo);
            string strDeviceGroup = drDeviceInfo["device_group_id"].ToString();
            string strDeviceModel = drDeviceInfo["device_info"].ToString();
            string strUri;
            if (drDeviceInfo["is_DVR"].ToString() == "1")
            {
                if (chNum == 0)
                {
                    if (strDeviceGroup == "26" || strDeviceModel == "AVC792PV" || strDeviceGroup == "92" || strDeviceModel == "KPD679B"
                            || (strDeviceModel == "STYLE1_AVD746B"))
                    {
                        strUri = string.Format("rtsp://{0}:{1}/live/h264/pc/ch0", strIP, strPort);
                    }
                    else
                    {
                        strUri = string.Format("rtsp://{0}:{1}/live/video/h264", strIP, strPort);
                    }
                }
                else
                {
                    if (strDeviceGroup == "26" || strDeviceModel == "AVC792PV" || strDeviceGroup == "116" || strDeviceModel == "AVT208"
                        || strDeviceGroup == "92" || strDeviceModel == "KPD679B"
                        || (strDeviceModel == "STYLE1_AVD746B"))
                        strUri = string.Format("rtsp://{0}:{1}/live/h264/pc/ch{2}", strIP, strPort, chNum);
                    else
                        strUri = string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", strIP, strPort, chNum);
                }
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1")
            {
                if (chNum == 0)
                {
                    strUri = string.Format("rtsp://{0}:{1}/live/video/ch1", strIP, strPort, chNum);
                }
                else
                {
                    strUri = string.Format("rtsp://{0}:{1}/live/video/ch{2}", strIP, strPort, chNum);
                }
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                if (strDeviceModel.Contains("80X"))
                    strUri = string.Format("rtsp://{0}:{1}/live/h264", strIP, strPort);
                else if (drDeviceInfo["device_args"].ToString().Contains("Profile"))
                {
                    strUri = string.Format("rtsp://{0}:{1}/live/video/profile2", strIP, strPort);
                }
                else
                    strUri = string.Format("rtsp://{0}:{1}/live/h264/VGA", strIP, strPort);
            }
            else
                strUri = string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", strIP, strPort, chNum);
            return new Uri(strUri);
        }
        
        private void CreateHasMemeberData()
        {
            string strQuerySetting = string.Format("SELECT Mapp.device_id, Mapp.durations FROM nvr_camera_mapping AS Mapp LEFT JOIN avmediaserver AS A ON Mapp.device_id = A.DeviceId LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_additional AS C ON B.device_id = C.device_id LEFT JOIN privilege_device_group AS D ON B.device_group_id = D.device_group_id WHERE Mapp.nvr_id='{0}' AND menber_id != '0' ORDER BY Mapp.rowid", iLayoutSettingId_.ToString());
            DataTable dtQuerySetting = da.GetInfoData(strQuerySetting).Tables[0];
            for (int x = 0; x < dtQuerySetting.Rows.Count; x++)
            {
                DataRow drSetting = dtQuerySetting.Rows[x];
                string[] intDeviceSecs = drSetting["durations"].ToString().Split(',');
                htSequenceSecs.Add(drSetting["device_id"].ToString(), intDeviceSecs);
            }
        }
        private DataTable GetDeviceMemberInfo(string strMemberIds)
        {
            string strNewSQL = string.Format("SELECT * FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_additional AS C ON B.device_id = C.device_id LEFT JOIN privilege_device_group AS D ON B.device_group_id = D.device_group_id WHERE A.DeviceId IN ({0})", strMemberIds);
            return da.GetInfoData(strNewSQL).Tables[0];
        }
        /// <summary>
        /// Places the window, sets top-most in windowed mode only, hooks position saving, starts
        /// both timers and opens the first pages. Sequence ticks arrive on the UI thread only after
        /// Load returns, so DoPlayInitPage resets iTicks before the first tick.
        /// </summary>
        private void SequenceBarPage_Load(object sender, EventArgs e)
        {
            if (this.strWindowPos == "")
                this.StartPosition = FormStartPosition.CenterScreen;
            else
            {
                // resize & relocate
                if (this.strTVWallMonitorIDs == "")
                {
                    // The saved position "x,y,width,height", e.g. "100,50,800,600", is the same
                    // format SetCurrentPosSize writes.
                    string[] arrPos = this.strWindowPos.Split(',');
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = new Point(Convert.ToInt32(arrPos[0]), Convert.ToInt32(arrPos[1]));
                    this.Size = new Size(Convert.ToInt32(arrPos[2]), Convert.ToInt32(arrPos[3]));
                }
                else
                {
                    OpenAsTVWall(strTVWallMonitorIDs);
                }
            }
            if (!bIsFull_)
                this.TopMost = bIsTopMost;
            else
                this.TopMost = false;


            // Attached after positioning, so the initial placement is not written back to the
            // database. Only windowed mode saves its position; full mode keeps it cleared.
            if (!bIsFull_)
            {
                this.Move += new EventHandler(SequenceBarPage_Move);
                this.Resize += new EventHandler(SequenceBarPage_Resize);
            }
            
            // The background check starts before any page is open; until then it finds no channels
            // to frame or switch.
            tCheckEMAP.Start();

            this.tSequence.Enabled = true;
            this.tSequence.Start();

            DoPlayInitPage();
        }

        /// <summary>
        /// Moves to page 0 so that tcLive_SelectedIndexChanged opens it and the page after it.
        /// </summary>
        private void DoPlayInitPage()
        {
            // A single page is selected already, so selecting it raises no change: the handler is
            // called here instead.
            if (tcLive.SelectedIndex == 0)
                tcLive_SelectedIndexChanged(tcLive, EventArgs.Empty);
            else
                tcLive.SelectTab(0);
        }

        /// <summary>
        /// Ticks spent on the shown page since the last page change; tcLive_SelectedIndexChanged
        /// resets it.
        /// </summary>
        int iTicks = 0;
        /// <summary>
        /// The start values 4 and 5 differ from page 0, so the first change to page 0 treats it as
        /// neither shown nor preloaded and opens it.
        /// </summary>
        int iCurrentBlock = 4;
        int iNextBlock = 5;
        Hashtable htSequenceData = new Hashtable();
        Hashtable htSequenceSecs = new Hashtable();
        /// <summary>
        /// The Forms timer already ticks on the UI thread, so UIThreadWork runs DoSwitchPage at
        /// once.
        /// </summary>
        private void tSequence_Tick(object sender, EventArgs e)
        {
            UIThreadWork(this, () =>
                {
                    DoSwitchPage();
                });
        }
        /// <summary>
        /// Once iTicks reaches the shown page's duration, selects the following page, wrapping to
        /// 0; the change handler resets iTicks. A page reached by the timer with duration 10 stays
        /// for 10 ticks of 1000 ms. A page reached through Load or a click stays one tick longer,
        /// because its count starts from 0 rather than 1.
        /// </summary>
        private void DoSwitchPage()
        {
            if (iTicks >= Convert.ToInt32(arrBlockDuration[iCurrentBlock]))
            {
                iCurrentBlock++;
                if (iCurrentBlock == this.tcLive.TabPages.Count)
                    iCurrentBlock = 0;

                // This raises tcLive_SelectedIndexChanged while iCurrentBlock already equals the
                // new page, so the handler does not rebuild the page it preloaded as next.
                tcLive.SelectTab(iCurrentBlock);
                iNextBlock = iCurrentBlock + 1;
                if (iNextBlock == this.tcLive.TabPages.Count)
                    iNextBlock = 0;
            }
            iTicks++;
        }
        /// <summary>
        /// Closes every recorded page other than the selected one and the previous next page. It
        /// then builds and opens the selected page unless it was the current or the preloaded next
        /// page, and builds and opens the page after it. With three pages, moving from 0 to 1 by
        /// the timer closes nothing at first, keeps 1 playing and builds 2; the next move closes 0.
        /// </summary>
        private void tcLive_SelectedIndexChanged(object sender, EventArgs e)
        {
            int tab = this.tcLive.SelectedIndex;
            iTicks = 0;
            //Kill other tabs
            for (int i = 0; i < this.arrListVDChannelPlayTab.Length; i++)
                if (i != tab && i != iNextBlock && arrListVDChannelPlayTab[i] != null)
                {
                    for (int j = 0; j < arrListVDChannelPlayTab[i].Count; j++)
                    {
                        if (arrListVDChannelPlayTab[i][j].DVObj != null)
                        {
                            // Status 0 lets DoPlayTargetVD open this device again, also on the
                            // page opened below.
                            dictLiveStatus[arrListVDChannelPlayTab[i][j].strDeviceId] = 0;
                            // Closing runs on a pool thread so the decoder calls do not hold up
                            // the UI; disposal and list removal return to the UI thread.
                            ThreadPool.QueueUserWorkItem(CloseChannel, arrListVDChannelPlayTab[i][j]);
                        }
                    }
                    // Closed once: later changes pass this page by.
                    arrListVDChannelPlayTab[i] = null;
                }
            //Open Current if not playing
            if (tab != iCurrentBlock && tab != this.iNextBlock)
            {
                Debug.WriteLine(string.Format("[SEQUENCE] ======= OPENING CURRENT [{0}] =======", tab));
                // The selected page was neither playing nor preloaded, as on the first change from
                // Load or a tab picked by hand.
                DoPlayListCh(PrepareVD(tab));
            }
            // The selected page becomes current and the following page, wrapping to 0, becomes
            // next.
            iCurrentBlock = tab;
            iNextBlock = iCurrentBlock + 1;
            if (iNextBlock == this.tcLive.TabPages.Count)
                iNextBlock = 0;
            //Open Next Block
            Debug.WriteLine(string.Format("[SEQUENCE] ======= OPENING NEXT [{0}] =======", this.iNextBlock));
            // A single page is its own next page, and it is open already.
            if (this.iNextBlock != tab)
                DoPlayListCh(PrepareVD(this.iNextBlock));
        }
        /// <summary>
        /// Runs on a pool thread: closes and releases the decoder, then on the UI thread disposes
        /// the channel and removes it from lstVDChannelPlay under syncRoot. The log shows the text
        /// after the first ':', so "Name: Gate" logs "Gate"; every name PrepareVD builds contains
        /// "Name:", so that index exists.
        /// </summary>
        private void CloseChannel(object channel)
        {
            ChannelVDPlay cvdp = channel as ChannelVDPlay;
            Debug.WriteLine("[SEQUENCE] Closing " + cvdp.strDeviceName.Split(':')[1].Trim());
            cvdp.DVObj.get_LiveClose(0);
            cvdp.DVObj.get_Release(0);
            UIThreadWork(this, () =>
            {
                cvdp.Dispose();
                lock (syncRoot)
                    lstVDChannelPlay.Remove(cvdp);
            });
        }

        /// <summary>
        /// Stops both timers and position saving and shrinks and hides the window at once. It then
        /// closes and releases every decoder still in lstVDChannelPlay on the UI thread.
        /// </summary>
        private void SequenceBarPage_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.TopMost = false;
            this.TopLevel = false;
            this.tSequence.Stop();
            this.tCheckEMAP.Stop();
            this.Move -= new EventHandler(SequenceBarPage_Move);
            this.Resize -= new EventHandler(SequenceBarPage_Resize);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(1, 1);
            this.SendToBack();
            this.ShowInTaskbar = false;
            for (int i = 0; i < this.lstVDChannelPlay.Count; i++)
            {
                if (this.lstVDChannelPlay[i].DVObj != null)
                {
                    this.lstVDChannelPlay[i].DVObj.get_LiveClose(0);
                    this.lstVDChannelPlay[i].DVObj.get_Release(0);
                }
            }
        }

        /// <summary>
        /// Writes "x,y,width,height" for this user, so a window at (100,50) sized 800x600 stores
        /// "100,50,800,600", the format Load parses back.
        /// </summary>
        private void SetCurrentPosSize()
        {
            string strWindowPos = string.Format("{0},{1},{2},{3}",
                this.Location.X.ToString(), this.Location.Y.ToString(), this.Size.Width, this.Size.Height);
            string strUpdatePos = string.Format("UPDATE privilege_controller_user SET sequence_pos='{0}' WHERE user_controller_id = '{1}'", strWindowPos, EscapeSqlValue(strUserId_));
            da.UpdateInfoData(strUpdatePos);
        }

        /// <summary>
        /// Stores an empty position for this user; full mode calls it so that no windowed size is
        /// kept.
        /// </summary>
        private void ResetPosSize()
        {
            string strUpdatePos = string.Format("UPDATE privilege_controller_user SET sequence_pos='{0}' WHERE user_controller_id = '{1}'", "", EscapeSqlValue(strUserId_));
            da.UpdateInfoData(strUpdatePos);
        }
        /// <summary>
        /// Windowed mode only; saves the position after every move event unless the window is on a
        /// TV wall.
        /// </summary>
        private void SequenceBarPage_Move(object sender, EventArgs e)
        {
            if (this.strTVWallMonitorIDs == "")
            {
                SetCurrentPosSize();
            }
        }

        /// <summary>
        /// Disposes the designer components, which include the sequence timer, before the base
        /// form; decoders are released in FormClosing and CloseChannel instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: a 1000 ms sequence timer driving tSequence_Tick, a tab control with
        /// bottom tabs filling the form, and a borderless, black, maximised window with Load,
        /// FormClosing and KeyDown handlers. The constructor overrides the border and window state
        /// in windowed mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SequenceBarPage));
            this.tSequence = new System.Windows.Forms.Timer(this.components);
            this.tcLive = new System.Windows.Forms.CustomTabControl();
            this.SuspendLayout();
            // 
            // tSequence
            // 
            this.tSequence.Interval = 1000;
            this.tSequence.Tick += new System.EventHandler(this.tSequence_Tick);
            // 
            // tcLive
            // 
            this.tcLive.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tcLive.DisplayStyle = System.Windows.Forms.TabStyle.Chrome;
            this.tcLive.DisplayStyleProvider.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.tcLive.DisplayStyleProvider.BorderColorHot = System.Drawing.SystemColors.ControlDark;
            this.tcLive.DisplayStyleProvider.BorderColorSelected = System.Drawing.Color.FromArgb(127, 157, 185);
            this.tcLive.DisplayStyleProvider.CloserColor = System.Drawing.Color.DarkGray;
            this.tcLive.DisplayStyleProvider.CloserColorActive = System.Drawing.Color.White;
            this.tcLive.DisplayStyleProvider.FocusTrack = false;
            this.tcLive.DisplayStyleProvider.HotTrack = true;
            this.tcLive.DisplayStyleProvider.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tcLive.DisplayStyleProvider.Opacity = 1F;
            this.tcLive.DisplayStyleProvider.Overlap = 16;
            this.tcLive.DisplayStyleProvider.Padding = new System.Drawing.Point(7, 5);
            this.tcLive.DisplayStyleProvider.Radius = 16;
            this.tcLive.DisplayStyleProvider.ShowTabCloser = false;
            this.tcLive.DisplayStyleProvider.TextColor = System.Drawing.SystemColors.ControlText;
            this.tcLive.DisplayStyleProvider.TextColorDisabled = System.Drawing.SystemColors.ControlDark;
            this.tcLive.DisplayStyleProvider.TextColorSelected = System.Drawing.SystemColors.ControlText;
            this.tcLive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcLive.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tcLive.HotTrack = true;
            this.tcLive.Location = new System.Drawing.Point(0, 0);
            this.tcLive.Name = "tcLive";
            this.tcLive.SelectedIndex = 0;
            this.tcLive.Size = new System.Drawing.Size(944, 544);
            this.tcLive.TabIndex = 0;
            // 
            // SequenceBarPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(944, 544);
            this.Controls.Add(this.tcLive);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "SequenceBarPage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SequenceBarPage";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SequenceBarPage_FormClosing);
            this.Load += new System.EventHandler(this.SequenceBarPage_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            this.ResumeLayout(false);

        }
    }
}
