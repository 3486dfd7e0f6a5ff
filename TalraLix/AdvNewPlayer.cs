/*
 * Shows live MJPEG camera streams in a grid of flat buttons, one button per channel, and rebuilds
 * that grid whenever the shared selections table or the event log names a new area, device or
 * event. Start-up arguments and app settings fix the screen, the window mode and the frame rates,
 * and Load builds the first grid, either from the current selection or from an NVR's preset play
 * areas. A one-second timer polls the database and dispatches layout, border, pause and preset
 * actions, while a five-second timer on the form's thread restarts streams that stopped delivering
 * frames. Each grid build queues a camera configuration push at a resolution level set by the
 * channel count, fills lstChannelPlay, and starts one decoder per channel whose frame and error
 * events update that channel's button.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Configuration;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MjpegProcessor;
using DataAccessLibrary;
using CMS.Utility;
using Jacksonsoft;
using TalraLix.Properties;

namespace TalraLix
{
    public partial class AdvNewPlayer : Form
    {
        /// <summary>
        /// One entry per visible cell, holding its button, grid position, credentials, stream URL
        /// and decoder; null until the first grid is built, and replaced by a new list on every
        /// rebuild.
        /// </summary>
        private List<ChannelPlay> lstChannelPlay;
        /// <summary>
        /// Number of channels the next layout is sized for; GetSingleDeviceInfo, GetAreaDevice and
        /// DoPlayPreSettingDevice overwrite it, and SetLayoutView and DoChangeReseltion read it.
        /// </summary>
        public int iChannels_ = 0;

        private MySQL_DataAccess da = new MySQL_DataAccess();

        /// <summary>
        /// Makes poll ticks and RenewAllMjpeg run one at a time. The stream health check runs on
        /// the form's thread, as the layout does.
        /// </summary>
        private object syncRoot = new object();

        /// <summary>
        /// Poll timer for selections and events; it has no SynchronizingObject, so its handler runs
        /// off the form's thread.
        /// </summary>
        System.Timers.Timer tCheckEMAP;
        /// <summary>
        /// Stream health timer; started by each grid build and stopped while SetupGUI replaces the
        /// grid.
        /// </summary>
        System.Timers.Timer tCheckMjpegStatus;

        /// <summary>
        /// True from Load until FormClosing hides the form.
        /// </summary>
        public bool bIsShow = false;
        
        /// <summary>
        /// "0" means nothing is selected. The Pre* fields hold the last polled values from
        /// selections, which are compared with Current* every second. Area and device start as
        /// the arguments, so only a selection other than the one started with changes the grid.
        /// </summary>
        private string strPreAreaId = "0";
        private string strPreDeviceId = "0";
        private string strPreHoverDeviceId = "0";
        private string strPrePTZId = "0";
        private string strPrePresetId = "0";
        
        private string strCurrentAreaId = "0";
        private string strCurrentDeviceId = "0";
        private string strCurrentHoverDeviceId = "0";
        private string strCurrentPTZId = "0";
        private string strCurrentPresetId = "0";

        private string strCurrentGroupId = "0";

        private string strUserId_ = "0";

        /// <summary>
        /// Frame-rate limits sent to cameras for resolution levels 1 to 4; the values here are
        /// replaced by the HighFR, MiddleFR, LowFR and LowestFR app settings in the constructor.
        /// </summary>
        int iHighFR = 12;
        int iMiddleFR = 10;
        int iLowFR = 6;
        int iLowestFR = 5;

        /// <summary>
        /// Time of the last grid build through SetLayoutView or of Load; MonitorMjpegStatus reloads
        /// the area once more than 12 hours have passed since it.
        /// </summary>
        DateTime dtUserOperaitionTime;
        /// <summary>
        /// Index into Screen.AllScreens used for full-screen placement.
        /// </summary>
        private int iScreenId = 0;

        private bool bNeedMonitorLive_ = true;          // 需要啟動VMS 監視功能
        private bool bNeedMonitorEvent_ = false;        // 需要啟動EMS 監視功能

        string strCurrentEventDeviceId_ = "0";

        /// <summary>
        /// App settings are read from the configuration file opened for TalraLix.exe, not from the
        /// running executable's own path.
        /// </summary>
        public Configuration config = ConfigurationManager.OpenExeConfiguration("TalraLix.exe");

        /// <summary>
        /// Shown on a button while its stream has no frames, and, for imgOperating, while its
        /// camera is being steered.
        /// </summary>
        Image imgVloss;
        Image imgOperating;

        private PropertyInfo _PropertyInfo = null; 

        /// <summary>
        /// Full-screen by default; argument [5] can turn it off to get a sizable, top-most window.
        /// </summary>
        private bool bIsFull_ = true;
        /// <summary>
        /// When non-zero, Load lays out the preset play areas of this NVR instead of the current
        /// selection.
        /// </summary>
        private int iNVRid = 0;

        /// <summary>
        /// Window rectangle as "x,y,w,h", the same format SetCurrentPosSize stores.
        /// </summary>
        private string strWindowPos = "";

        /// <summary>
        /// Host and port passed to GetRemoteInfoData when reading the selections table.
        /// </summary>
        private string strSelectionIp_ = "127.0.0.1";
        private string strSelectionPort_ = "3306";

        /// <summary>
        /// Comma-separated monitor ids; when set, the window is placed by OpenAsTVWall and moves
        /// are not saved.
        /// </summary>
        private string strTVWallMonitorIDs = "";

        /// <summary>
        /// Highest av_status_log rowid already handled; GetCurrentEvent only looks at rows above
        /// it.
        /// </summary>
        private string strCurrentRowId_ = "0";

        /// <summary>
        /// Direct-device rows keyed by DeviceId; when a device appears here, its row replaces the
        /// device's own row for address, credentials and quality values.
        /// </summary>
        DataTable dtDircetDevice = new DataTable();

        #region //20160909 add for TVWall function used
        /// <summary>
        /// One table per preset play area, in the order of the play_path list, filled by
        /// DoPlayPreSettingDevice.
        /// </summary>
        List<DataTable> lstPlayAreaDevices = new List<DataTable>();
        List<TableLayoutPanel> lstSubPanel = new List<TableLayoutPanel>();
        #endregion

        #region //20160913 add for reseolution control
        /// <summary>
        /// Sends the resolution configuration to each camera in DoChangeReseltion.
        /// </summary>
        private DataTrigger dtr = new DataTrigger();
        #endregion


        #region //20160913 add for execute playing plan
        /// <summary>
        /// Set while the matching wait-window work runs; while true, DoPlayEventDevice or
        /// DoPlaySingleDevice drops a new request.
        /// </summary>
        private bool bIsEventPlaying = false;
        private bool bIsSinglePlaying = false;
        #endregion

        /// <summary>
        /// With an empty array none of the set-up below runs; with exactly two arguments only the
        /// screen index is read and [1] is ignored.
        /// </summary>
        public AdvNewPlayer(string[] arr)
        {
            // Arguments: [0] is the screen index. When more than two are given, [1] is the area
            // id and [2] the device id. Optional after that: [3] group id, [4] user id, [5]
            // full-screen flag, [6] NVR id, [7] window position "x,y,w,h", [8] video-wall monitor
            // ids.
            if (arr.Length != 0)
            {
                iScreenId = Convert.ToInt32(arr[0]);

                if (arr.Length > 2)
                {
                    // Setting both Current and Pre to the start values keeps the first poll from
                    // treating the starting area and device as a change.
                    strCurrentAreaId = arr[1];
                    strCurrentDeviceId = arr[2];
                    strPreAreaId = arr[1];
                    strPreDeviceId = arr[2];
                    if (arr.Length > 3) strCurrentGroupId = arr[3];
                    if (arr.Length > 4) strUserId_ = arr[4];
                    // Convert.ToBoolean accepts "True" or "False" in any case and throws on any
                    // other text.
                    if (arr.Length > 5) bIsFull_ = Convert.ToBoolean(arr[5]);
                    if (arr.Length > 6) iNVRid = Convert.ToInt32(arr[6]);
                    if (arr.Length > 7) strWindowPos = arr[7];

                    #region //20160912 Add for ver 2.7.21 single window control
                    // Nine or more arguments select the video-wall placement path below when the
                    // window is not full-screen.
                    if (arr.Length > 8)
                    {
                        strTVWallMonitorIDs = arr[8];
                    }
                    #endregion

                }
                // Controls must exist before the window is positioned and resized.
                InitializeComponent();

                if (bIsFull_)
                {
                    // Fills the chosen screen's working area, then clears the stored window
                    // position for this user.
                    SetWindowPosition(iScreenId);
                    ResetPosSize();
                }
                else
                {
                    #region //20160912 Modified for ver 2.7.21 single window control
                    // Each move of a windowed player writes its position back for this user,
                    // unless it is on a video wall.
                    this.Move += new EventHandler(AdvNewPlayer_Move);

                    FormBorderStyle = FormBorderStyle.Sizable;
                    WindowState = FormWindowState.Normal;

                    // No stored position centres the window; otherwise the "x,y,w,h" string is
                    // split, for example "100,50,800,600" gives Location (100,50) and Size
                    // 800x600.
                    if (strWindowPos == "")
                        StartPosition = FormStartPosition.CenterScreen;
                    else
	                {
                        if (strTVWallMonitorIDs == "")
                        {
                            // The string must have four integer parts; fewer parts throw
                            // IndexOutOfRangeException and non-numbers throw FormatException, both
                            // out of the constructor.
                            string[] arrW = strWindowPos.Split(',');

                            StartPosition = FormStartPosition.Manual;

                            Location = new Point(Convert.ToInt32(arrW[0]), Convert.ToInt32(arrW[1]));
                            Size = new Size(Convert.ToInt32(arrW[2]), Convert.ToInt32(arrW[3]));
                        }
                        else
	                    {
                            // The video-wall path ignores the stored rectangle and takes its
                            // bounds from the monitor ids.
                            OpenAsTVWall(strTVWallMonitorIDs);        
	                    }
	                }
                    // Only the windowed player is kept above other windows.
                    TopMost = true;
                    #endregion
                }

                #region //20160913 Add for distinct VMS or EMS function
                // Each listed app setting must exist and parse; a missing key or bad value throws
                // here and stops construction.
                bNeedMonitorLive_ = Convert.ToBoolean(config.AppSettings.Settings["MonitorLive"].Value);
                bNeedMonitorEvent_ = Convert.ToBoolean(config.AppSettings.Settings["MonitorEvent"].Value);
                iHighFR = Convert.ToInt32(config.AppSettings.Settings["HighFR"].Value);
                iMiddleFR = Convert.ToInt32(config.AppSettings.Settings["MiddleFR"].Value);
                iLowFR = Convert.ToInt32(config.AppSettings.Settings["LowFR"].Value);
                iLowestFR = Convert.ToInt32(config.AppSettings.Settings["LowestFR"].Value);

                #endregion
                
                #region //20160915 add for direct device info
                // Loaded once; later lookups in SetupGUI, DoPresetCamera and DoChangeReseltion use
                // this table and do not see newer database rows.
                GetDirectDevices();
                #endregion

                #region //20160914 Add for execute EMS function
                // Moving the event marker to the newest log row makes events logged before
                // start-up be ignored.
                if (bNeedMonitorEvent_)
                    GetCurrentEventRowId();
                #endregion


                // Both images come from the project resources and are shared by every button.
                imgVloss = Resources.vloss;
                imgOperating = Resources.operating;

                // System.Timers timers fire on thread-pool threads. The selection and event poll
                // runs every 1 s there, and the stream health check every 5 s on the form's thread,
                // where the channel list and buttons are changed. Neither starts here: the poll
                // starts in Load, and the health check once a camera grid is built.
                tCheckEMAP = new System.Timers.Timer(1000);
                // The handler takes syncRoot, so a tick that starts while the previous one is
                // still running waits for it.
                tCheckEMAP.Elapsed += new System.Timers.ElapsedEventHandler(tCheckEMAP_Elapsed);
                tCheckMjpegStatus = new System.Timers.Timer(5000);
                // Marshals the health check onto the form's thread, where buttons and
                // lstChannelPlay are changed.
                tCheckMjpegStatus.SynchronizingObject = this;
                tCheckMjpegStatus.Elapsed += new System.Timers.ElapsedEventHandler(tCheckMjpegStatus_Elapsed);
                // A placeholder value; Load sets the real time before the first health tick can
                // read it.
                dtUserOperaitionTime = new DateTime();
            }
        }

        /// <summary>
        /// Escape a value before it is placed inside a quoted SQL literal
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private static string SqlEscape(string strValue)
        {
            // Null becomes an empty literal.
            if (strValue == null)
                return "";
            // Backslashes are doubled and single quotes doubled, so O'Neil\x becomes O''Neil\\x
            // inside the quotes.
            return strValue.Replace("\\", "\\\\").Replace("'", "''");
        }

        #region //20160912 Add for single window function
        /// <summary>
        /// OepnAsTVWall : Open TalraLix as TV Wall
        /// </summary>
        /// <param name="strMonitorIDs"></param>
        private void OpenAsTVWall(string strMonitorIDs)
        {
            // The four bounds are filled by SetWindowPositionTVWall from the monitor id list.
            int iTop;
            int iLeft;
            int iWidth;
            int iHeight;
            TVWallDisplay.SetWindowPositionTVWall(strMonitorIDs, out iLeft, out iTop, out iWidth, out iHeight);

            // The client area's top on screen minus the window's top gives the title bar height.
            Rectangle rectangle = this.RectangleToScreen(this.ClientRectangle);
            int titleHeight = rectangle.Top - this.Top;

            #region Resize window
            // The title height is taken off the requested height, so 1080 with a 30-pixel title
            // gives a window height of 1050.
            this.Height = iHeight - titleHeight;
            this.Left = iLeft;
            this.Top = iTop;
            this.Width = iWidth;
            #endregion
        }
        #endregion

        /// <summary>
        /// This table is used for control resolution.
        /// </summary>
        private void GetDirectDevices()
        {
            // Only rows with a group id are kept, and the quality columns come from that group.
            string strCmd = String.Format("SELECT A.DeviceId, A.SourceIp, A.SourcePort, A.SourceUserId, A.SourceUserPw, B.best_quality, B.high_quality, B.middle_quality, B.remote_quality " +
                                          "FROM privilege_device_camera_direct AS A " +
                                          "LEFT JOIN privilege_device_group AS B " +
                                          "ON A.device_group_id = B.device_group_id " +
                                          "WHERE A.device_group_id != '' " +
                                          "ORDER BY A.rowid ASC");
            dtDircetDevice = da.GetInfoData(strCmd).Tables[0];

            // A key on DeviceId lets Rows.Contains and Rows.Find look up a device; duplicate
            // DeviceId values make setting the key throw.
            DataColumn[] columnPrimaryKey = new DataColumn[1];
            columnPrimaryKey[0] = dtDircetDevice.Columns["DeviceId"];//欄位名稱
            dtDircetDevice.PrimaryKey = columnPrimaryKey;
        }

        /// <summary>
        /// Sets _PropertyInfo to true on each child, descending into children that have their own
        /// children; the loop stops at the first child with none, so its later siblings are not
        /// visited.
        /// </summary>
        private void SearchControl(Control Ctrl)
        {
            foreach (Control c in Ctrl.Controls)
            {
                Debug.WriteLine(c.Name + " 建立DoubleBuffer");
                _PropertyInfo.SetValue(c, true, null);
                if (c.HasChildren)
                    SearchControl(c);
                else
                    break;
            }   
        }

        /// <summary>
        /// Runs on the form's thread because the timer's SynchronizingObject is the form.
        /// </summary>
        void tCheckMjpegStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            MonitorMjpegStatus();
        }

        /// <summary>
        /// An index not in Screen.AllScreens throws; the working area leaves out the task bar.
        /// </summary>
        private void SetWindowPosition(int iScreenID)
        {
            Screen s = Screen.AllScreens[iScreenID];
            this.Left = s.WorkingArea.Left;
            this.Top = s.WorkingArea.Top;
            this.Width = s.WorkingArea.Width; 
            this.Height = s.WorkingArea.Height;
        }

        /// <summary>
        /// Returns the device's own row, or, when that device is a recorder's "/ch0" entry, every
        /// other channel row sharing its IP and port; iChannels_ is set to the row count returned.
        /// </summary>
        private DataTable GetSingleDeviceInfo(string strDeviceId)
        {
            #region // Direct to private_device and avMediaServer table to get device information
            string strCmd = String.Format(
                                          "SELECT A.device_name, A.device_args, B.device_id, C.DeviceId, C.SourceUserId, C.SourceUserPw, C.SourcePort, C.SourceIp, C.SourceCh, C.ScaledSourceCh, D.device_group_id, D.is_NVR, D.best_quality, D.high_quality, D.middle_quality, D.remote_quality " +
                                          "FROM privilege_device AS A " +
                                          "LEFT JOIN privilege_device_additional AS B " +
                                          "ON A.device_id = B.device_id " +
                                          "LEFT JOIN avmediaserver AS C " +
                                          "ON A.device_id = C.DeviceId " +
                                          "LEFT JOIN privilege_device_group AS D " +
                                          "ON A.device_group_id = D.device_group_id " +
                                          "WHERE A.device_id = '{0}'", SqlEscape(strDeviceId));
            #endregion

            #region // Retrieve Information by using the above strCmd
            DataTable dt = da.GetInfoData(strCmd).Tables[0];

            DataTable dtChannelInfo = null;
            // Starts at 1 so a plain device or a device with no rows yields a one-cell layout.
            iChannels_ = 1;
            if (dt.Rows.Count > 0)
            {
                // A "/ch0" source marks the whole recorder; its channels are fetched in place of
                // the device itself.
                if (dt.Rows[0]["SourceCh"].ToString() == "/ch0")
                {
                    DataRow dr = dt.Rows[0];
                    // Matches by IP and port and excludes "/ch0", so a recorder with eight other
                    // channel rows yields eight rows and a 3x3 grid.
                    strCmd = String.Format("SELECT A.device_name, A.device_args, B.device_id, C.DeviceId, C.SourceUserId, C.SourceUserPw, C.SourcePort, C.SourceIp, C.ScaledSourceCh, D.device_group_id, D.is_NVR, D.best_quality, D.high_quality, D.middle_quality, D.remote_quality " +
                                                            "FROM privilege_device AS A " +
                                                            "LEFT JOIN privilege_device_additional AS B " +
                                                            "ON A.device_id = B.device_id " +
                                                            "LEFT JOIN avmediaserver AS C " +
                                                            "ON A.device_id = C.DeviceId " +
                                                            "LEFT JOIN privilege_device_group AS D " +
                                                            "ON A.device_group_id = D.device_group_id " +
                                                            "WHERE C.SourceIp='{0}' AND C.SourcePort='{1}' AND SourceCh!='{2}' " +
                                                            "ORDER BY A.device_id", SqlEscape(dr["SourceIp"].ToString()), SqlEscape(dr["SourcePort"].ToString()), "/ch0");
                    dtChannelInfo = da.GetInfoData(strCmd).Tables[0];
                }
            }

            // Only the recorder case replaces the result; a recorder with no other channels
            // returns an empty table and sets iChannels_ to 0.
            if (dtChannelInfo != null)
            {
                iChannels_ = dtChannelInfo.Rows.Count;
                dt = dtChannelInfo;
            }
            #endregion

            return dt;
        }

        /// <summary>
        /// Returns the devices of an area, or for area "0" the first 24 NVR channels by device id,
        /// keyed by DeviceId, and sets iChannels_ to the row count.
        /// </summary>
        private DataTable GetAreaDevice(string strAreaId)
        {
            #region modified for ver 2.7.21 update large amont of cameras retirev method
            string strCmd = "";

            // Area "0" means nothing selected, so a default set of NVR channels is shown; "/ch0"
            // rows are left out because they stand for whole recorders.
            if (strAreaId == "0")
            {
                strCmd = String.Format("SELECT A.device_name, A.device_args, B.device_id, C.DeviceId, C.SourceUserId, C.SourceUserPw, C.SourcePort, C.SourceIp, C.ScaledSourceCh, D.device_group_id, D.is_NVR, D.best_quality, D.high_quality, D.middle_quality, D.remote_quality " +
                                                "FROM privilege_device AS A " +
                                                "LEFT JOIN privilege_device_additional AS B " +
                                                "ON A.device_id = B.device_id " +
                                                "LEFT JOIN avmediaserver AS C " +
                                                "ON A.device_id = C.DeviceId " +
                                                "LEFT JOIN privilege_device_group AS D " +
                                                "ON A.device_group_id = D.device_group_id " +
                                                "WHERE C.SourceCh != '/ch0' " +
                                                "AND D.is_nvr = '1' " +
                                                "ORDER BY A.device_id " +
                                                "LIMIT 0, 24");
            }
            else
            {
                // The "/ch0" filter also drops devices with no media-server row, because a
                // comparison with NULL is not true in SQL.
                strCmd = String.Format("SELECT B.device_name, B.device_args, C.device_id, D.DeviceId, D.SourceUserId, D.SourceUserPw, D.SourcePort, D.SourceIp, D.ScaledSourceCh, E.device_group_id, E.is_NVR, E.best_quality, E.high_quality, E.middle_quality, E.remote_quality " +
                                                        "FROM privilege_device_area_mapping AS A " +
                                                        "LEFT JOIN privilege_device AS B " +
                                                        "ON A.device_id = B.device_id " +
                                                        "LEFT JOIN privilege_device_additional AS C " +
                                                        "ON A.device_id = C.device_id " +
                                                        "LEFT JOIN avmediaserver AS D " +
                                                        "ON A.device_id = D.DeviceId " +
                                                        "LEFT JOIN privilege_device_group AS E " +
                                                        "ON B.device_group_id = E.device_group_id " +
                                                        "WHERE A.area_id = '{0}' " +
                                                        "AND  D.SourceCh != '/ch0'", SqlEscape(strAreaId));
            }
            #endregion

            DataTable dt = da.GetInfoData(strCmd).Tables[0];
            
            // Set up primary key in order to search device id
            DataColumn[] columnPrimaryKey = new DataColumn[1];
            // The key lets SetupGUI and friends find rows by DeviceId; a device mapped twice into
            // the area makes this throw.
            columnPrimaryKey[0] = dt.Columns["DeviceId"];//欄位名稱
            dt.PrimaryKey = columnPrimaryKey;
            iChannels_ = dt.Rows.Count;
            return dt;
        }

        /// <summary>
        /// Reads the shared selection row, compares it with the Pre values and reports which
        /// actions are due, then stores the new values as Pre so each change is reported once.
        /// </summary>
        private bool GetCurrentSelections(out bool bNeedChangeArea, out bool bNeedChangeDevice, out bool bNeedChangeHover, out int iShowHintIndex, out bool bNeedPresetCamera)
        {
            bool bIsEnable = false;

            bNeedChangeArea = false;
            bNeedChangeDevice = false;
            bNeedChangeHover = false;
            bNeedPresetCamera = false;
            iShowHintIndex = 0;

            // Check current NVR or DVR address is completely ready, if is pass. if not stop checking
            string strCmd = String.Format("SELECT * FROM avmediaserver");    
            DataTable dt = da.GetInfoData(strCmd).Tables[0];
            // The count test passes for any returned table, so the rest runs whenever the
            // media-server query returns.
            if (dt.Rows.Count >= 0)
            {
                bIsEnable = true;
                // Retrieve NVR Command, When event query to DB change to DB link
                strCmd = String.Format("SELECT * FROM selections");
                // The selection row is read from the host in strSelectionIp_ and
                // strSelectionPort_, not through GetInfoData.
                dt = da.GetRemoteInfoData(strCmd, strSelectionIp_, strSelectionPort_).Tables[0];
                // With no selection row, the Current values keep their last values, so nothing
                // counts as changed.
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    strCurrentAreaId = dr["areaid"].ToString();
                    strCurrentDeviceId = dr["deviceid"].ToString();
                    strCurrentHoverDeviceId = dr["mousehover"].ToString();
                    strCurrentPTZId = dr["ptz"].ToString();
                    strCurrentPresetId = dr["presetid"].ToString();
                }

                /* 因為 CurrentAreaId 已經存到 select table 中所以無需再存到 DB 中 */
                if (strCurrentAreaId != "0")
                {
                    // A cleared area ("0") never triggers a change; only a different non-zero area
                    // does.
                    if (strPreAreaId != strCurrentAreaId)
                        bNeedChangeArea = true;
                }

                // PreHoverDeviceId will not get from DB direct, so
                if (strCurrentDeviceId != "0")
                {
                    if (strPreDeviceId != strCurrentDeviceId)
                        bNeedChangeDevice = true;
                }
                
                // PTZ hint: "0" to "15" gives 1 (pause that camera), "15" to "15" gives 0, and
                // "15" to "0" gives 2 (resume paused cameras).
                if (strCurrentPTZId != "0")
                {
                    if (strPrePTZId != strCurrentPTZId)
                        iShowHintIndex = 1;
                }
                else
                {
                    if (strPrePTZId != "0")
                        iShowHintIndex = 2; // Continue
                }

                // A new non-zero preset id triggers one preset move; repeating the same id does
                // nothing.
                if (strCurrentPresetId != "0")
                {
                    if (strCurrentPresetId != strPrePresetId)
                        bNeedPresetCamera = true;
                }

                #region // 要在之後比較前先做判斷，若比較前做判斷會出現沒有比到的問題
                // Hover is compared even for "0", so clearing the hover also redraws the borders,
                // leaving all white.
                if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                    bNeedChangeHover = true;
                #endregion

                // Storing after every comparison makes the next tick compare against this tick's
                // values.
                strPreAreaId = strCurrentAreaId;
                strPreDeviceId = strCurrentDeviceId;
                strPreHoverDeviceId = strCurrentHoverDeviceId;
                strPrePTZId = strCurrentPTZId;
                strPrePresetId = strCurrentPresetId;
            }

            return bIsEnable;
        }

        /// <summary>
        /// The lock keeps a tick from overlapping another tick or RenewAllMjpeg; live and event
        /// checks run in that order within one tick.
        /// </summary>
        void tCheckEMAP_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (syncRoot)
            {
                if (bNeedMonitorLive_)
                    DoCheckLive();

                if (bNeedMonitorEvent_)
                    DoCheckEvent();
            }    
        }

        #region //20160914 Add for EMS Function
        private void DoCheckEvent()
        {
            // At most one event is handled per tick; later events wait for the next ticks.
            bool bIsEventExist = GetCurrentEvent();
            if (bIsEventExist)
            {
                DoPlayEventDevice("Changing to Event..");
            }
        }

        /// <summary>
        /// GetCurrentEvent : If the current event happened and get the device id
        /// </summary>
        /// <returns></returns>
        private bool GetCurrentEvent()
        {
            bool bIsEventExist = false;

            // Only rows after the stored marker count; with the marker "0", every row in the log
            // is newer.
            string strCmd = String.Format("SELECT * FROM av_status_log WHERE rowid > '{0}'", SqlEscape(strCurrentRowId_));
            DataTable dt = da.GetInfoData(strCmd).Tables[0];

            if (dt.Rows.Count > 0)
            {
                // The first returned row moves the marker forward and names the device to show.
                strCurrentRowId_ = dt.Rows[0]["rowid"].ToString();
                strCurrentEventDeviceId_ = dt.Rows[0]["device_id"].ToString();
                bIsEventExist = true;
            }

            return bIsEventExist;
        }

        private void GetCurrentEventRowId()
        {
            // Picks the newest row so the marker starts at the end of the log; an empty log leaves
            // it at "0".
            string strCmd = String.Format("SELECT * FROM av_status_log ORDER BY rowid DESC LIMIT 0, 1");
            DataTable dt = da.GetInfoData(strCmd).Tables[0];

            if (dt.Rows.Count > 0)
                strCurrentRowId_ = dt.Rows[0]["rowid"].ToString();
        }
        #endregion

        #region //20160914 Add for VMS Function

        /// <summary>
        /// Runs one poll of the selection row and performs the actions it reports, in a fixed
        /// order: preset, layout, hover border, then PTZ hint.
        /// </summary>
        private void DoCheckLive()
        {
            // Check change area or hover
            bool bNeedChangeArea = false;
            bool bNeedChangeDevice = false;
            bool bNeedChangeHover = false;
            bool bNeedPresetCamera = false;
            int idoChangeToHint = 0;
            // A false result skips every action for this tick.
            bool bIsEnable = GetCurrentSelections(out bNeedChangeArea, out bNeedChangeDevice, out bNeedChangeHover, out idoChangeToHint, out bNeedPresetCamera);
            if (bIsEnable)
            {
                // The preset runs before any layout change, using the device id just read.
                if (bNeedPresetCamera)
                    DoPresetCamera();

                // A new device takes priority over a new area, as at start.
                if (bNeedChangeDevice)
                    DoPlaySingleDevice("Changing to Device..");
                else if (bNeedChangeArea)
                    DoPlayAreaDevices("Changing Area..");

                // Borders are applied to whatever grid exists at this point.
                if (bNeedChangeHover)
                    DoChangeChannelBorder(strCurrentHoverDeviceId);

                if (idoChangeToHint == 1)
                    DoChangeToHint();
                else if (idoChangeToHint == 2)
                    DoContinuePlaying();
            }
        }

        /// <summary>
        /// Sends the current preset to the selected device; the preset id is 1-based and sent
        /// 0-based, so "3" becomes "2".
        /// </summary>
        private void DoPresetCamera()
        {
            #region // Get device information
            // For a recorder's "/ch0" entry this returns its channel rows, and the first channel
            // row is used.
            DataTable dt = GetSingleDeviceInfo(strCurrentDeviceId);
            #endregion

            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                // The direct-device row, when present, replaces the device row for the command.
                if (dtDircetDevice.Rows.Contains(strCurrentDeviceId))
                    dr = dtDircetDevice.Rows.Find(strCurrentDeviceId);

                #region // Preset camera action
                // A new command object is made for each preset move.
                OCXPTZLib ocx = new OCXPTZLib();
                ocx.ExecDeviceCmd(dr, (Convert.ToInt32(strCurrentPresetId) - 1).ToString());
                #endregion
            }
        }


        /// <summary>
        /// DoChangeToHint : 在切換到 PTZ Hint Mode 時要使用的方法。
        /// </summary>
        private void DoChangeToHint()
        {
            // Runs on the thread that owns tlpLive as it is at call time; a later rebuild replaces
            // tlpLive with a new panel.
            UIThreadWork(tlpLive, delegate()
                {
                    for (int i = 0; i < lstChannelPlay.Count; i++)
                    {
                        ChannelPlay cp = lstChannelPlay[i];
                        // Only the cell showing the steered device is paused; every matching cell
                        // is paused if the device appears more than once.
                        if (cp.strDeviceId == strCurrentPTZId)
                        {
                            // bIsPause makes MonitorMjpegStatus skip this channel so it is not
                            // restarted while paused.
                            cp.bIsPause = true;
                            cp.mDecoder.StopStream();
                            // Unhooking both handlers keeps late frames or errors from replacing
                            // the "controlled" image.
                            cp.mDecoder.FrameReady -= new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                            cp.mDecoder.Error -= new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                            cp.iReceiveFrame++;

                            // The operating image and caption stay until DoContinuePlaying
                            // restores the channel.
                            cp.btnMJPEG.BackgroundImage = this.imgOperating;
                            cp.btnMJPEG.ForeColor = Color.White;
                            cp.btnMJPEG.Font = new System.Drawing.Font("PMingLiU", 10.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
                            cp.btnMJPEG.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
                            cp.btnMJPEG.Text = "This device is being controlled.";
                        }
                    }
                });
        }

        /// <summary>
        /// DoContinuePlaying : 在收到不是PTZ時可以繼續放影像
        /// </summary>
        private void DoContinuePlaying()
        {
            // Resumes every paused channel, not only the one that was steered.
            UIThreadWork(tlpLive, delegate()
                {
                    for (int i = 0; i < lstChannelPlay.Count; i++)
                    {
                        ChannelPlay cp = lstChannelPlay[i];
                        if (cp.bIsPause)
                        {
                            // Handlers are hooked again on the same decoder that StopStream
                            // halted, then the stream is parsed again from its saved path and
                            // credentials.
                            cp.mDecoder.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                            cp.mDecoder.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                            cp.mDecoder.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);

                            #region //repaint
                            cp.btnMJPEG.Font = new System.Drawing.Font("PMingLiU", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
                            cp.btnMJPEG.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                            cp.btnMJPEG.Text = cp.strDeviceName;
                            #endregion

                            // Cleared last so the health check treats the channel as live again
                            // from the next tick.
                            cp.bIsPause = false;
                        }
                    }
                });
        }

        /// <summary>
        /// Gives the hovered device's cell a 3-pixel red border and every other cell a 1-pixel
        /// white border; an id matching no cell leaves all white.
        /// </summary>
        private void DoChangeChannelBorder(string strCurrentHover)
        {
            UIThreadWork(tlpLive, delegate()
                {
                    for (int i = 0; i < lstChannelPlay.Count; i++)
                    {
                        ChannelPlay cp = lstChannelPlay[i];
                        if (cp.strDeviceId == strCurrentHover)
                        {
                            cp.btnMJPEG.FlatAppearance.BorderColor = Color.Red;
                            cp.btnMJPEG.FlatAppearance.BorderSize = 3;
                        }
                        else
                        {
                            cp.btnMJPEG.FlatAppearance.BorderColor = Color.White;
                            cp.btnMJPEG.FlatAppearance.BorderSize = 1;
                        }
                    }
                });
        }
        #endregion

        /// <summary>
        /// Shows the latest event device through the wait window unless an event layout is already
        /// running.
        /// </summary>
        private void DoPlayEventDevice(string strMsg)
        {
            if (!bIsEventPlaying)
            {
                WaitWindow.Show(DoPlayEventChannel, strMsg);
            } 
        }

        /// <summary>
        /// The device id is passed to the wait window along with the message; a request that comes
        /// while one is running is dropped.
        /// </summary>
        private void DoPlaySingleDevice(string strMsg)
        {
            if (!bIsSinglePlaying)
            {
                WaitWindow.Show(DoPlaySingleChannel, strMsg, strCurrentDeviceId);
            } 
        }

        /// <summary>
        /// Area changes have no busy flag, so each reported area change starts a new load.
        /// </summary>
        private void DoPlayAreaDevices(string strMsg)
        {
            WaitWindow.Show(DoPlayAllChannel, strMsg, strCurrentAreaId);
        }

        /// <summary>
        /// For Initialation without any selection made
        /// </summary>
        private void DoPlayInitialDevices()
        {
            // Device selection wins over area, so a start with a device id shows only that device
            // or its recorder's channels.
            DataTable dt = new DataTable();
            #region //20160909 add for device level selection retrieve
            if (strCurrentDeviceId != "0")
                dt = GetSingleDeviceInfo(strCurrentDeviceId);
            else
                dt = GetAreaDevice(strCurrentAreaId);

            // An empty result shows a single placeholder cell instead of an empty grid.
            if (dt.Rows.Count > 0)
                SetLayoutView(dt);
            else
                SetupInitialGUI();
            #endregion
        }

        /// <summary>
        /// Load the play areas preset for the NVR and lay them out
        /// </summary>
        private void DoPlayPreSettingDevice()
        {
            // Reads this NVR's play_path, a comma list of camera counts, one per play area.
            string strCmd = String.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'", iNVRid.ToString());
            DataTable dt = da.GetInfoData(strCmd).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // A value such as "4,4,8" gives three areas; a non-numeric part throws in the loop
                // below.
                string[] arrPath = dr["play_path"].ToString().Split(',');

                int iStart = 0;
                for (int i = 0; i < arrPath.Length; i++)
                {
                    // Each count takes the next slice of the NVR's camera mapping in rowid order:
                    // "4,4,8" loads rows 0-3, 4-7 and 8-15.
                    int iCount = Convert.ToInt32(arrPath[i]);
                    strCmd = String.Format("SELECT A.device_id, B.device_name, B.device_args, C.device_group_id, C.is_NVR, C.best_quality, C.high_quality, C.middle_quality, C.remote_quality, D.DeviceId, D.SourceUserId, D.SourceUserPw, D.SourcePort, D.SourceIp, D.ScaledSourceCh " +
                                           "FROM nvr_camera_mapping AS A " +
                                           "LEFT JOIN privilege_device AS B " +
                                           "ON A.device_id = B.device_id " +
                                           "LEFT JOIN privilege_device_group AS C " +
                                           "ON B.device_group_id = C.device_group_id " +
                                           "LEFT JOIN avmediaserver AS D " +
                                           "ON A.device_id = D.DeviceId " +
                                           "WHERE A.nvr_id='{0}' " +
                                           "ORDER BY A.rowid ASC " +
                                           "LIMIT {1}, {2}", iNVRid.ToString(), iStart, iCount);
                    // The table is added even when the slice returns fewer rows than asked for.
                    DataTable dtArea = da.GetInfoData(strCmd).Tables[0];
                    iStart += iCount;
                    lstPlayAreaDevices.Add(dtArea);
                }
                // The total of all counts, 16 in the example, sets the resolution level used by
                // DoChangeReseltion.
                iChannels_ = iStart;
            }

            // The list is created before the layout is queued, because BeginInvoke may run the
            // layout later. Without a setting row there is no area, and a single empty
            // placeholder cell is built.
            lstChannelPlay = new List<ChannelPlay>();
            UIThreadWork(this, delegate()
                {
                    if (lstPlayAreaDevices.Count > 0)
                        SetLayoutByPreSetting();
                    else
                        SetupInitialGUI();
                });
        }

        /// <summary>
        /// 讓控制項線程能安全的由其他線程處理
        /// </summary>
        /// <param name="ctl"></param>
        /// <param name="code"></param>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code();
        }

        /// <summary>
        /// 根據預設的視窗分割集合來產生影像呈現結果
        /// </summary>
        private void SetLayoutByPreSetting()
        {
            // Layout is suspended while the outer panel and all sub-panels are built, and resumed
            // once at the end.
            this.SuspendLayout();

            // The old panel is removed and not disposed; its buttons and decoders are not stopped
            // here.
            Controls.Remove(tlpLive);
            tlpLive = new TableLayoutPanel();
            tlpLive.BackColor = Color.Black;
            tlpLive.Dock = DockStyle.Fill;
            tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            tlpLive.Margin = new Padding(0);

            // Six areas give a 3x2 outer grid and four give 2x2; any other count gives 1x1, which
            // shows only the first area.
            int iSubPanelX = 1;
            int iSubPanelY = 1;

            if (lstPlayAreaDevices.Count == 6)
            {
                iSubPanelX = 3;
                iSubPanelY = 2;
            }
            else if (lstPlayAreaDevices.Count == 4)
            {
                iSubPanelX = 2;
                iSubPanelY = 2;
            }

            tlpLive.ColumnCount = iSubPanelX;
            for (int i = 0; i < iSubPanelX; i++)
                tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iSubPanelX));


            tlpLive.RowCount = iSubPanelY;
            for (int i = 0; i < iSubPanelY; i++)
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iSubPanelY));

            #region // 根據TableLayoutPanel的組成添加組件，先找行再找列
            // Areas are taken in list order, filling each outer row left to right before the next
            // row.
            int iArea = 0;
            for (int y = 0; y < iSubPanelY; y++)
            {
                for (int x = 0; x < iSubPanelX; x++)
                {
                    TableLayoutPanel vtlpSub = new TableLayoutPanel();
                    vtlpSub.BackColor = Color.Black;
                    vtlpSub.Dock = DockStyle.Fill;
                    vtlpSub.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
                    vtlpSub.Margin = new Padding(0);

                    int iSubClmX = 1;       // 預設為1
                    int iSubClmY = 1;

                    // Each area is sized by its own row count, not by the total.
                    DataTable dt = lstPlayAreaDevices[iArea];
                    int iDevices = dt.Rows.Count;
                    #region //20160918 modified for control resolution
                    // The camera configuration for this area runs on the thread pool, so cell
                    // building does not wait for the camera requests.
                    System.Threading.ThreadPool.QueueUserWorkItem(state =>
                    {
                        DataTable dtSub = (DataTable)state;
                        DoChangeReseltion(dtSub);
                    }, dt);
                    #endregion

                    #region // 依照通道數量來定格數
                    // Ten devices give 4 columns and 3 rows; 0 devices or more than 16 keep the
                    // 1x1 default, so only the first row is shown.
                    if (iDevices > 12 && iDevices <= 16)
                    {
                        iSubClmX = 4;
                        iSubClmY = 4;
                    }
                    else if (iDevices > 9 && iDevices <= 12)
                    {
                        iSubClmX = 4;
                        iSubClmY = 3;
                    }
                    else if (iDevices > 6 && iDevices <= 9)
                    {
                        iSubClmX = 3;
                        iSubClmY = 3;
                    }
                    else if (iDevices > 4 && iDevices <= 6)
                    {
                        iSubClmX = 3;
                        iSubClmY = 2;
                    }
                    else if (iDevices > 1 && iDevices <= 4)
                    {
                        iSubClmX = 2;
                        iSubClmY = 2;
                    }
                    else if (iDevices == 1)
                    {
                        iSubClmX = 1;
                        iSubClmY = 1;
                    }
                    #endregion

                    vtlpSub.ColumnCount = iSubClmX;
                    for (int i = 0; i < iSubClmX; i++)
                        vtlpSub.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iSubClmX));

                    vtlpSub.RowCount = iSubClmY;
                    for (int i = 0; i < iSubClmY; i++)
                        vtlpSub.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iSubClmY));

                    // The sub-panel is placed in its outer cell before its buttons are added.
                    tlpLive.Controls.Add(vtlpSub, x, y);

                    // 這部分通道
                    int iDeviceRows = 0;
                    for (int i = 0; i < vtlpSub.RowCount; i++)
                    {
                        for (int j = 0; j < vtlpSub.ColumnCount; j++)
                        {
                            try
                            {
                                #region 添加 Button

                                // Cells past the area's row count make this index throw; the
                                // exception is caught below and the cell stays empty.
                                DataRow dr = dt.Rows[iDeviceRows];
                                // Rows without a device id or group id are skipped, leaving their
                                // cell empty.
                                if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                                {
                                    int iPort = Convert.ToInt32(dr["SourcePort"].ToString());

                                    // For NVR channels the stream port is the base port plus the
                                    // channel number, so port 8000 with "/ch3" gives 8003.
                                    if (dr["is_NVR"].ToString() == "1")
                                    {
                                        #region // Calculate the port for DVR
                                        int iChannel = Convert.ToInt32(dr["ScaledSourceCh"].ToString().Replace("/ch", ""));
                                        iPort += iChannel;
                                        #endregion
                                    }

                                    Button btnMJPEG = new Button();
                                    btnMJPEG.Dock = System.Windows.Forms.DockStyle.Fill;
                                    btnMJPEG.FlatStyle = FlatStyle.Flat;
                                    btnMJPEG.Margin = new Padding(0);
                                    // The button is named by device id so it can be told apart in
                                    // the panel.
                                    btnMJPEG.Name = dr["DeviceId"].ToString();
                                    btnMJPEG.Text = dr["device_name"].ToString();
                                    btnMJPEG.TextAlign = ContentAlignment.BottomLeft;
                                    btnMJPEG.ForeColor = Color.White;
                                    btnMJPEG.BackgroundImage = this.imgVloss;
                                    btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                                    vtlpSub.Controls.Add(btnMJPEG, j, i);

                                    ChannelPlay cp = new ChannelPlay();
                                    cp.btnMJPEG = btnMJPEG;
                                    cp.iTableX = j;
                                    cp.iTableY = i;
                                    cp.strUserId = dr["SourceUserId"].ToString();
                                    cp.strUserPw = dr["SourceUserPw"].ToString();
                                    cp.strDeviceId = dr["DeviceId"].ToString();
                                    cp.strDeviceName = dr["device_name"].ToString();
                                    if (dr["device_args"] != System.DBNull.Value)
                                        cp.strStreamSource = dr["device_args"].ToString();

                                    // A direct-device row replaces dr, so the quality values, IP
                                    // and credentials below can come from it, while iPort was
                                    // already worked out from the original row.
                                    if (dtDircetDevice.Rows.Contains(dr["device_id"]))
                                        dr = dtDircetDevice.Rows.Find(dr["device_id"]);

                                    cp.strBestResolution = dr["best_quality"].ToString();
                                    cp.strMiddleResolution = dr["high_quality"].ToString();
                                    cp.strLowResolution = dr["middle_quality"].ToString();

                                    // Starting as offline makes the first received frame switch
                                    // the cell out of the no-signal state.
                                    cp.isChangeToOffline = true;
                                    cp.iCheckFrame = 0;
                                    cp.iReceiveFrame = 0;

                                    // The stream address is IP and port without a scheme;
                                    // GetDeviceMjpegPath adds the URL around it.
                                    cp.strStreamUrl = String.Format("{0}:{1}", dr["SourceIp"].ToString(), iPort.ToString());
                                    // The area's own row count chooses the stream resolution for
                                    // this cell.
                                    cp.uMJpegPath = GetDeviceMjpegPath(cp, dt.Rows.Count);

                                    #region // Enable MJPEG Function
                                    // Each cell gets its own decoder; frames and errors find their
                                    // cell by comparing the sending decoder with mDecoder.
                                    MjpegDecoder md = new MjpegDecoder();
                                    md.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                                    md.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                                    md.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);
                                    Debug.WriteLine("Play Path -> " + cp.uMJpegPath);
                                    cp.mDecoder = md;
                                    // Only cells whose decoder started are added, so
                                    // lstChannelPlay can be shorter than the number of cells.
                                    lstChannelPlay.Add(cp);
                                    #endregion

                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.Message);
                                Debug.WriteLine(ex.Source);
                                Debug.WriteLine(ex.StackTrace);
                            }
                            // Advances for every cell, including skipped and failed ones, so each
                            // cell maps to one table row.
                            iDeviceRows++;
                        }
                    }

                    iArea++;
                }
            }
            #endregion

            // The new panel is added after all sub-panels are filled.
            Controls.Add(tlpLive);

            this.ResumeLayout(true);

            #region //20160913 Add for monitor channel frame and reset channel action
            // Health checks begin only after the streams are started.
            tCheckMjpegStatus.Start();
            #endregion
        }

        /// <summary>
        /// Setup live Inironment
        /// </summary>
        /// <param name="dt"></param>
        public void SetLayoutView(DataTable dt)
        {
            // Each layout counts as user activity and restarts the 12-hour reload period.
            dtUserOperaitionTime = DateTime.Now;

            int iX = 0;
            int iY = 0;

            // Picks the smallest grid for the channel count: 10 channels give 4x3, 50 give 8x7; 0
            // or more than 100 leave both at 0, so SetupGUI builds no cells.
            if (iChannels_ > 90 && iChannels_ <= 100)
            {
                iX = 10;
                iY = 10;
            }
            else if (iChannels_ > 81 && iChannels_ <= 90)
            {
                iX = 10;
                iY = 9;
            }
            else if (iChannels_ > 72 && iChannels_ <= 81)
            {
                iX = 9;
                iY = 9;
            }
            else if (iChannels_ > 64 && iChannels_ <= 72)
            {
                iX = 9;
                iY = 8;
            }
            else if (iChannels_ > 56 && iChannels_ <= 64)
            {
                iX = 8;
                iY = 8;
            }
            else if (iChannels_ > 49 && iChannels_ <= 56)
            {
                iX = 8;
                iY = 7;
            }
            else if (iChannels_ > 42 && iChannels_ <= 49)
            {
                iX = 7;
                iY = 7;
            }
            else if (iChannels_ > 36 && iChannels_ <= 42)
            {
                iX = 7;
                iY = 6;
            }
            else if (iChannels_ > 30 && iChannels_ <= 36)
            {
                iX = 6;
                iY = 6;
            }
            else if (iChannels_ > 25 && iChannels_ <= 30)
            {
                iX = 6;
                iY = 5;
            }
            else if (iChannels_ > 20 && iChannels_ <= 25)
            {
                iX = 5;
                iY = 5;
            }
            else if (iChannels_ > 16 && iChannels_ <= 20)
            {
                iX = 5;
                iY = 4;
            }
            else if (iChannels_ > 12 && iChannels_ <= 16)
            {
                iX = 4;
                iY = 4;
            }
            else if (iChannels_ > 9 && iChannels_ <= 12)
            {
                iX = 4;
                iY = 3;
            }
            else if (iChannels_ > 6 && iChannels_ <= 9)
            {
                iX = 3;
                iY = 3;
            }
            else if (iChannels_ > 4 && iChannels_ <= 6)
            {
                iX = 3;
                iY = 2;
            }
            else if (iChannels_ > 1 && iChannels_ <= 4)
            {
                iX = 2;
                iY = 2;
            }
            else if (iChannels_ == 1)
            {
                iX = 1;
                iY = 1;
            }

            // SetLayoutView is reached from wait-window threads and the form's thread, and the
            // grid must be built on the form's thread.
            UIThreadWork(this, delegate()
                {
                    // iX, iY and dt are captured, so a layout queued with BeginInvoke keeps the
                    // values from this call.
                    SetupGUI(iX, iY, dt);
                });
        }

        /// <summary>
        /// Builds a one-cell placeholder with the no-signal image and an entry with no decoder, for
        /// when no device is shown; it does not start the health timer.
        /// </summary>
        public void SetupInitialGUI()
        {
            // The previous list is replaced without stopping its decoders.
            lstChannelPlay = new List<ChannelPlay>();

            Controls.Remove(tlpLive);
            tlpLive = new TableLayoutPanel();
            tlpLive.BackColor = Color.Black;
            tlpLive.Dock = DockStyle.Fill;
            // Inset cell borders, unlike the borderless outer panel in SetLayoutByPreSetting.
            tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;

            tlpLive.ColumnCount = 1;
            for (int i = 0; i < 1; i++)
                tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));


            tlpLive.RowCount = 1;
            for (int i = 0; i < 1; i++)
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            Controls.Add(tlpLive);

            // 這部分通道
            int iDeviceRows = 0;
            for (int i = 0; i < tlpLive.RowCount; i++)
            {
                for (int j = 0; j < tlpLive.ColumnCount; j++)
                {
                    try
                    {
                        Button btnMJPEG = new Button();
                        btnMJPEG.Dock = System.Windows.Forms.DockStyle.Fill;
                        btnMJPEG.FlatStyle = FlatStyle.Flat;
                        btnMJPEG.Margin = new Padding(0);
                        // Name "0" and empty text mark a cell with no device.
                        btnMJPEG.Name = "0";
                        btnMJPEG.Text = "";
                        btnMJPEG.TextAlign = ContentAlignment.BottomLeft;
                        btnMJPEG.ForeColor = Color.White;
                        btnMJPEG.BackgroundImage = this.imgVloss;
                        btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                        tlpLive.Controls.Add(btnMJPEG, j, i);

                        ChannelPlay cp = new ChannelPlay();
                        cp.btnMJPEG = btnMJPEG;

                        // Offline is false here, unlike real cells, though no decoder exists to
                        // send frames.
                        cp.isChangeToOffline = false;
                        cp.iTableX = i;
                        cp.iTableY = j;
                        cp.strUserId = "";
                        cp.strUserPw = "";
                        cp.strDeviceId = "";
                        cp.strDeviceName = "";
                        cp.strStreamSource = "";
                        cp.strBestResolution = "";
                        cp.strMiddleResolution = "";
                        cp.strLowResolution = "";

                        cp.iCheckFrame = 0;
                        cp.iReceiveFrame = 0;
                        cp.bIsPause = false;

                        cp.strStreamUrl = "";
                        // A null decoder makes the health check, error handler and
                        // DoStopAllChannel skip this entry.
                        cp.mDecoder = null;
                        lstChannelPlay.Add(cp);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        Debug.WriteLine(ex.Source);
                        Debug.WriteLine(ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every cell's button and decoder from the stored channel data under syncRoot, so
        /// it cannot overlap a poll tick.
        /// </summary>
        private void RenewAllMjpeg()
        {
            lock (syncRoot)
            {
                for (int i = 0; i < lstChannelPlay.Count; i++)
                {
                    try
                    {
                        #region // 更換推送Button
                        // The old button is disposed before it is removed from the panel.
                        lstChannelPlay[i].btnMJPEG.Dispose();
                        tlpLive.Controls.Remove(lstChannelPlay[i].btnMJPEG);

                        Button btnMJPEG = new Button();
                        lstChannelPlay[i].btnMJPEG = btnMJPEG;

                        btnMJPEG.Dock = System.Windows.Forms.DockStyle.Fill;
                        btnMJPEG.FlatStyle = FlatStyle.Flat;
                        btnMJPEG.Margin = new Padding(0);
                        btnMJPEG.Name = lstChannelPlay[i].strDeviceId;
                        btnMJPEG.Text = lstChannelPlay[i].strDeviceName;
                        btnMJPEG.TextAlign = ContentAlignment.BottomLeft;
                        btnMJPEG.ForeColor = Color.White;
                        // The new button goes back to the cell saved in iTableX and iTableY; it
                        // has no background image until a frame arrives.
                        tlpLive.Controls.Add(btnMJPEG, lstChannelPlay[i].iTableX, lstChannelPlay[i].iTableY);
                        #endregion

                        // A channel without a decoder throws here; the exception is caught and
                        // that channel is left with only its new button.
                        lstChannelPlay[i].mDecoder.StopStream();

                        lstChannelPlay[i].mDecoder = new MjpegDecoder();
                        lstChannelPlay[i].mDecoder.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                        lstChannelPlay[i].mDecoder.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                        // The new decoder reuses the stored path and credentials, so the stream
                        // resolution stays the same.
                        lstChannelPlay[i].mDecoder.ParseStream(lstChannelPlay[i].uMJpegPath, lstChannelPlay[i].strUserId, lstChannelPlay[i].strUserPw);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        Debug.WriteLine(ex.Source);
                        Debug.WriteLine(ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole grid with an iX by iY panel and starts one stream per row of dt, up
        /// to iChannels_; must run on the form's thread because it changes controls.
        /// </summary>
        public void SetupGUI(int iX, int iY, DataTable dt)
        {
            #region //Modified for ver 2.7.21 update large amont of cameras retirev method used
            // The camera configuration runs in parallel on the thread pool, using the table and
            // iChannels_ at the time it runs.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                DataTable dtSub = (DataTable)state;
                DoChangeReseltion(dtSub);
            }, dt);
            #endregion

            #region //20160913 Add for Playing region, to restart checking frame.
            // Stopped so the health check cannot touch channels while the list is replaced.
            tCheckMjpegStatus.Stop();
            #endregion

            // Old decoders are stopped and unhooked before the list is replaced, so no old stream
            // updates a disposed button.
            DoStopAllChannel();
            lstChannelPlay = new List<ChannelPlay>();

            // The old panel is removed before the new one is built.
            Controls.Remove(tlpLive);

            tlpLive = new TableLayoutPanel();
            tlpLive.BackColor = Color.Black;
            tlpLive.Dock = DockStyle.Fill;
            tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;

            // Each column gets an equal share, 25% each for 4 columns.
            tlpLive.ColumnCount = iX;
            for (int i = 0; i < iX; i++)
                tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iX));


            tlpLive.RowCount = iY;
            for (int i = 0; i < iY; i++)
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iY));

            // The panel is added before filling; cells are then filled row by row, left to right.
            Controls.Add(tlpLive);

            // 這部分通道
            int iDeviceRows = 0;
            for (int i = 0; i < tlpLive.RowCount; i++)
            {
                for (int j = 0; j < tlpLive.ColumnCount; j++)
                {
                    // Cells past the channel count stay empty: 10 channels in a 4x3 grid leave the
                    // last two cells blank.
                    if (iDeviceRows < iChannels_)
                    {
                        try
                        {
                            #region 添加 Button

                            // iChannels_ can exceed dt's rows; an index past the end throws and is
                            // caught below.
                            DataRow dr = dt.Rows[iDeviceRows];
                            int iPort = Convert.ToInt32(dr["SourcePort"].ToString());

                            // For NVR channels the port is the base port plus the channel number,
                            // so port 8000 with "/ch3" gives 8003.
                            if (dr["is_NVR"].ToString() == "1")
                            {
                                #region // Calculate the port for DVR
                                // ScaledSourceCh must be "/ch" followed by an integer; anything
                                // else throws and the cell stays empty.
                                int iChannel = Convert.ToInt32(dr["ScaledSourceCh"].ToString().Replace("/ch", ""));
                                iPort += iChannel;
                                #endregion
                            }

                            Button btnMJPEG = new Button();
                            btnMJPEG.Dock = System.Windows.Forms.DockStyle.Fill;
                            btnMJPEG.FlatStyle = FlatStyle.Flat;
                            btnMJPEG.Margin = new Padding(0);
                            btnMJPEG.Name = dr["DeviceId"].ToString();
                            btnMJPEG.Text = dr["device_name"].ToString();
                            btnMJPEG.TextAlign = ContentAlignment.BottomLeft;
                            btnMJPEG.ForeColor = Color.White;
                            // The no-signal image is shown only when live monitoring is on.
                            if (bNeedMonitorLive_)
                            {
                                btnMJPEG.BackgroundImage = this.imgVloss;
                                btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                            }
                            tlpLive.Controls.Add(btnMJPEG, j, i);

                            ChannelPlay cp = new ChannelPlay();
                            cp.btnMJPEG = btnMJPEG;
                            cp.isChangeToOffline = true;
                            cp.iTableX = j;
                            cp.iTableY = i;
                            cp.strUserId = dr["SourceUserId"].ToString();
                            cp.strUserPw = dr["SourceUserPw"].ToString();
                            cp.strDeviceId = dr["DeviceId"].ToString();
                            cp.strDeviceName = dr["device_name"].ToString();
                            if (dr["device_args"] != System.DBNull.Value)
                                cp.strStreamSource = dr["device_args"].ToString();
                            
                            // When the device is listed as direct, its direct row supplies the
                            // quality values, IP and credentials used below.
                            if(dtDircetDevice.Rows.Contains(dr["device_id"]))
                                dr = dtDircetDevice.Rows.Find(dr["device_id"]);

                            // The high and middle quality columns feed the middle and low
                            // resolutions, as in GetRespondMJpegStreamCGI's levels 2 and 3.
                            cp.strBestResolution = dr["best_quality"].ToString();
                            cp.strMiddleResolution = dr["high_quality"].ToString();
                            cp.strLowResolution = dr["middle_quality"].ToString();

                            cp.iCheckFrame = 0;
                            cp.iReceiveFrame = 0;

                            cp.strStreamUrl = String.Format("{0}:{1}", dr["SourceIp"].ToString(), iPort.ToString());
                            // The table's row count chooses the stream resolution for every cell
                            // in this grid.
                            cp.uMJpegPath = GetDeviceMjpegPath(cp, dt.Rows.Count);

                            #region // Enable MJPEG Function
                            // Handlers are hooked before ParseStream so the first frame or error
                            // reaches this cell.
                            MjpegDecoder md = new MjpegDecoder();
                            md.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                            md.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                            md.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);
                            Debug.WriteLine("Play Path -> " + cp.uMJpegPath);
                            cp.mDecoder = md;
                            lstChannelPlay.Add(cp);
                            #endregion

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                            Debug.WriteLine(ex.Source);
                            Debug.WriteLine(ex.StackTrace);
                        }
                    }
                    // Advances for every cell, including empty and failed ones.
                    iDeviceRows++;
                }
            }

            #region //20160913 Add for restart checking frame event
            // Restarted after the grid is filled, so the first check comes five seconds after the
            // rebuild.
            tCheckMjpegStatus.Start();
            #endregion
        }

        /// <summary>
        /// Get the stream url
        /// </summary>
        /// <param name="cp">ChannelPlay object</param>
        /// <param name="iChannels">Channels have Playing</param>
        /// <returns></returns>
        private Uri GetDeviceMjpegPath(ChannelPlay cp, int iChannels)
        {
            // The default URL has no resolution parameter; it is kept for any stream source other
            // than "" and "ResolutionIndependent".
            Uri uMJpegPath = new Uri(String.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG", cp.strStreamUrl));

            // One channel uses the best resolution, 2 to 6 the middle one and more than 6 the low
            // one; 4 channels pick strMiddleResolution.
            string strResolution = cp.strBestResolution;
            if (iChannels > 1 && iChannels <= 6)
                strResolution = cp.strMiddleResolution;
            else if (iChannels > 6)
                strResolution = cp.strLowResolution;

            // Only "ResolutionIndependent" sources add the chosen resolution to the URL.
            if (cp.strStreamSource == "")
                uMJpegPath = new Uri(String.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG", cp.strStreamUrl));
            else if (cp.strStreamSource == "ResolutionIndependent")
                uMJpegPath = new Uri(String.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG&resolution={1}", cp.strStreamUrl, strResolution));
            return uMJpegPath;
        }

        /// <summary>
        /// Control Playing Camera resolution
        /// </summary>
        /// <param name="dt"></param>
        private void DoChangeReseltion(DataTable dt)
        {
            // Level from iChannels_: 1 gives 1, 2 to 6 give 2, 7 to 24 give 3, and 0 or more than
            // 24 give 4.
            int iLevel = 0;

            if (iChannels_ == 1)
                iLevel = 1;
            else if (iChannels_ > 1 && iChannels_ <= 6)
                iLevel = 2;
            else if (iChannels_ > 6 && iChannels_ <= 24)
                iLevel = 3;
            else
                iLevel = 4;


            // One configuration request per row, sent in table order on the calling thread.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                // A device without a media-server row has no port and no camera to tune; its cell
                // is left empty.
                if (dr["device_id"].ToString() != "0" && dr["SourcePort"].ToString() != "")
                {
                    int iPort = Convert.ToInt32(dr["SourcePort"].ToString());

                    // Same port rule as in the grid builders: base port plus the "/chN" number for
                    // NVR channels.
                    if (dr["is_NVR"].ToString() == "1")
                    {
                        #region // Calculate the port for DVR
                        int iChannel = Convert.ToInt32(dr["ScaledSourceCh"].ToString().Replace("/ch", ""));
                        iPort += iChannel;
                        #endregion
                    }

                    string strDeviceArgs = "";
                    if (dr["device_args"] != System.DBNull.Value)
                        strDeviceArgs = dr["device_args"].ToString();

                    // The direct row, when present, supplies the IP, credentials and quality
                    // values used in the request.
                    if (dtDircetDevice.Rows.Contains(dr["device_id"]))
                        dr = dtDircetDevice.Rows.Find(dr["device_id"]);

                    // Posts "set" to the camera's Config.cgi with data built for the level and the
                    // device's stream source.
                    dtr.GetResultFromConfigCGI(dr["SourceIp"].ToString(), iPort.ToString(), dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString(),
                                                "cgi-bin/user/Config.cgi", "set", this.GetRespondMJpegStreamCGI(dr, iLevel, strDeviceArgs));
                }
            }
        }

        /// <summary>
        /// GetRespondMJpegStreamCGI : Build the config CGI data to change resolution and frame rate
        /// </summary>
        /// <param name="dr">DataRow</param>
        /// <param name="iLevel">the resolution level chosen</param>
        /// <param name="strStreamSource">stream source of the device</param>
        /// <returns></returns>
        private string GetRespondMJpegStreamCGI(DataRow dr, int iLevel, string strStreamSource)
        {
            // Each level fixes a profile resolution and frame-rate limit; "ResolutionIndependent"
            // sources instead get a frame rate for the quality named in the matching column.
            string reData = "";

            // Level 1 is 1280x720 at iHighFR, level 2 is 720x480 at iMiddleFR, level 3 is 352x240
            // at iLowFR, and any other level is 352x240 at iLowestFR.
            if (iLevel == 1)
            {
                reData = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Width=1280&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=720&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iHighFR.ToString());

                // For these sources the quality column supplies the stream name inside the key.
                if(strStreamSource == "ResolutionIndependent")
                    reData = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["best_quality"].ToString(), iHighFR.ToString());
            }
            else if (iLevel == 2)
            {
                reData = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Width=720&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=480&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iMiddleFR.ToString());

                if (strStreamSource == "ResolutionIndependent")
                    reData = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["high_quality"].ToString(), iMiddleFR.ToString());
            }
            else if (iLevel == 3)
            {
                reData = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Width=352&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=240&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iLowFR.ToString());

                if (strStreamSource == "ResolutionIndependent")
                    reData = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["middle_quality"].ToString(), iLowFR.ToString());
            }
            else
            {
                // Levels other than 1 to 3, including 4, land here.
                reData = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Width=352&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=240&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iLowestFR.ToString());

                if (strStreamSource == "ResolutionIndependent")
                    reData = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["remote_quality"].ToString(), iLowestFR.ToString());
            }
            Debug.WriteLine("Resolution -> " + reData);
            return reData;
        }

        /// <summary>
        /// Makes one channel fill the grid by giving its row and column 100 percent and all others
        /// 0.
        /// </summary>
        private void ScaleAssignedChannel(string strDevieId)
        {
            // Matches by device id; the first match is used.
            ChannelPlay cp = lstChannelPlay.Find(new Predicate<ChannelPlay>(cmjpg => cmjpg.strDeviceId == strDevieId));
            for (int j = 0; j < tlpLive.RowCount; j++)
            {
                if (j == cp.iTableY)
                    tlpLive.RowStyles[j].Height = 100;
                else
                    tlpLive.RowStyles[j].Height = 0;
            }

            for (int k = 0; k < tlpLive.ColumnCount; k++)
            {
                if (k == cp.iTableX)
                    tlpLive.ColumnStyles[k].Width = 100;
                else
                    tlpLive.ColumnStyles[k].Width = 0;
            }
        }

        /// <summary>
        /// 當 MJPEG 連線發生問題時把 Button 改變成 Connection Time Out
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mjpeg_Error(object sender, MjpegProcessor.ErrorEventArgs e)
        {
            // Logs the error, shows the no-signal image on the failing cell and stops its stream;
            // the health check restarts it later.
            Debug.WriteLine(e.Message);
            Debug.WriteLine(e.ErrorCode.ToString());
            // A decoder no longer in the list makes Find return null, and the access below then
            // throws inside the try and is logged.
            ChannelPlay cp = lstChannelPlay.Find(new Predicate<ChannelPlay>(cmjpg => cmjpg.mDecoder == ((MjpegDecoder)sender)));
            try
            {
                if (cp.mDecoder != null)
                {
                    if (bNeedMonitorLive_)
                    {
                        // The image is swapped only on the change to offline, not on each repeated
                        // error.
                        if (!cp.isChangeToOffline)
                        {
                            cp.btnMJPEG.BackgroundImage = this.imgVloss;
                            cp.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                            cp.isChangeToOffline = true;
                        }
                    }
                    // Zeroing both counters makes the next health check see no frames and restart
                    // the stream.
                    cp.mDecoder.StopStream();
                    cp.iCheckFrame = 0;
                    cp.iReceiveFrame = 0;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        #region //20160913 Add for monitor channel frame
        /// <summary>
        /// Either reloads the whole area after 12 hours without a layout, or restarts any unpaused
        /// stream that received no frames since the last check.
        /// </summary>
        private void MonitorMjpegStatus()
        {
            #region New method for listen to user operation
            // Measured from the last layout or Load; every layout resets it.
            TimeSpan timeOperationCount = DateTime.Now.Subtract(dtUserOperaitionTime);
            if (timeOperationCount.TotalHours > 12)
            {
                // Reloads the current area even if the grid showed a single device or preset
                // areas; an empty area leaves the grid as it is.
                DataTable dt = GetAreaDevice(strCurrentAreaId);      //20160913 Use GetAreaDevice will replace the configuration
                if (dt.Rows.Count > 0)
                    SetLayoutView(dt);
            }
            else
            {
                // Each check either finds new frames and resets the count, or finds none and
                // restarts the stream: 30 frames in a period reset the count to 0, and a second
                // period with 0 frames triggers a restart.
                for (int i = 0; i < lstChannelPlay.Count; i++)
                {
                    ChannelPlay cp = lstChannelPlay[i];
                    // iCheckFrame stays 0 in this code, so the test means no frame arrived since
                    // the last reset.
                    if (cp.iReceiveFrame == cp.iCheckFrame && !cp.bIsPause)
                    {
                        if (cp.mDecoder != null)
                        {
                            try
                            {
                                if (!cp.isChangeToOffline)
                                {
                                    cp.btnMJPEG.BackgroundImage = this.imgVloss;
                                    cp.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                                    cp.isChangeToOffline = true;
                                }
                                // The same decoder is stopped and parsed again with the saved path
                                // and credentials.
                                cp.mDecoder.StopStream();
                                cp.mDecoder.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.Message);
                                Debug.WriteLine(ex.Source);
                                Debug.WriteLine(ex.StackTrace);
                            }
                        }
                    }
                    else
                        cp.iReceiveFrame = 0;
                }
            }
            #endregion
        }

        /// <summary>
        /// 當收到影像時把影像貼到相對應的 Button 上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mjpeg_FrameReady(object sender, FrameReadyEventArgs e)
        {
            // Frames from a decoder that left the list in a rebuild match no entry and are
            // dropped.
            ChannelPlay cp = lstChannelPlay.Find(new Predicate<ChannelPlay>(cmjpg => cmjpg.mDecoder == ((MjpegDecoder)sender)));
            if (cp != null)
            {
                // The count is what MonitorMjpegStatus checks to decide whether the stream is
                // alive.
                cp.iReceiveFrame++;
                if (cp.isChangeToOffline)
                    cp.isChangeToOffline = false;
                // The frame bitmap itself becomes the button background, replacing any no-signal
                // or operating image.
                cp.btnMJPEG.BackgroundImage = e.Bitmap;
                cp.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
            }
        }
        #endregion

        #region //20160913 Add for execute playing plan
        /// <summary>
        /// Wait-window work: loads the event device, or its recorder's channels, and lays them out;
        /// an unknown device leaves the grid unchanged.
        /// </summary>
        public void DoPlayEventChannel(object sender, WaitWindowEventArgs e)
        {
            // Set for the whole load so DoPlayEventDevice drops requests that arrive meanwhile.
            bIsEventPlaying = true;
            DataTable dt = GetSingleDeviceInfo(strCurrentEventDeviceId_);
            Debug.WriteLine(String.Format("Playing Event Device Id -> {0}", strCurrentEventDeviceId_));
            if (dt.Rows.Count > 0)
                SetLayoutView(dt);

            bIsEventPlaying = false;
        }

        /// <summary>
        /// Wait-window work for a selected device; same flow as the event case, guarded by
        /// bIsSinglePlaying.
        /// </summary>
        public void DoPlaySingleChannel(object sender, WaitWindowEventArgs e)
        {
            bIsSinglePlaying = true;
            DataTable dt = GetSingleDeviceInfo(strCurrentDeviceId);
            if (dt.Rows.Count > 0)
                SetLayoutView(dt);

            bIsSinglePlaying = false;
        }

        /// <summary>
        /// Wait-window work for an area; an area with no devices leaves the grid unchanged.
        /// </summary>
        public void DoPlayAllChannel(object sender, WaitWindowEventArgs e)
        {
            DataTable dt = GetAreaDevice(strCurrentAreaId);
            if(dt.Rows.Count > 0)
                SetLayoutView(dt);
        }

        /// <summary>
        /// Stops every decoder, unhooks its handlers and disposes its button; entries without a
        /// decoder are left alone.
        /// </summary>
        public void DoStopAllChannel()
        {
            if (lstChannelPlay != null)
            {
                for (int i = 0; i < lstChannelPlay.Count; i++)
                {
                    // Placeholder cells have no decoder and are skipped.
                    if (lstChannelPlay[i].mDecoder != null)
                    {
                        try
                        {
                            // Stopping before unhooking lets no further frames reach the handlers
                            // once the list is replaced.
                            lstChannelPlay[i].mDecoder.StopStream();
                            lstChannelPlay[i].mDecoder.FrameReady -= new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                            lstChannelPlay[i].mDecoder.Error -= new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                            lstChannelPlay[i].btnMJPEG.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                            Debug.WriteLine(ex.Source);
                            Debug.WriteLine(ex.StackTrace);
                        }
                        finally
                        {
                            // Cleared even after a failure, so the entry is not stopped twice.
                            lstChannelPlay[i].mDecoder = null;
                            lstChannelPlay[i].btnMJPEG = null;
                        }
                    }
                }
            }
        }
        #endregion

        #region //20160913 Modified for running two kind of servce
        /// <summary>
        /// Builds the first grid, then starts the poll timer so selection changes are seen only
        /// after that.
        /// </summary>
        private void AdvPlayer_Load(object sender, EventArgs e)
        {
            bIsShow = true;

            dtUserOperaitionTime = DateTime.Now;
            // Without an NVR id the starting selection is shown when live monitoring is on,
            // otherwise a placeholder; with one, the preset play areas are shown.
            if (iNVRid == 0)
            {
                if (bNeedMonitorLive_)
                    DoPlayInitialDevices();
                else
                    SetupInitialGUI();
            }
            else
                DoPlayPreSettingDevice();

            // The health timer is started by the grid builders, not here.
            tCheckEMAP.Start();
        }

        /// <summary>
        /// Closing is cancelled and the form only hides, so it and its streams stay in memory for
        /// reuse.
        /// </summary>
        private void AdvPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            bIsShow = false;
            // Both timers stop, so no polling or restarts happen while hidden; the running
            // decoders are not stopped here.
            tCheckEMAP.Stop();
            tCheckMjpegStatus.Stop();
            this.Hide();
        }
        #endregion

        #region //20160913 Add for MultiScreen
        /// <summary>
        /// For reset talralix's position and size via open as full screen will reset size
        /// </summary>
        private void SetCurrentPosSize()
        {
            // Stored as "x,y,w,h", the same form the constructor reads from argument [7].
            String strPos = String.Format("{0},{1},{2},{3}", Location.X.ToString(), Location.Y.ToString(), Size.Width, Size.Height);

            // Written for the current user on every move, one UPDATE per Move event.
            string strCmd = String.Format("UPDATE privilege_controller_user SET emap_pos='{0}' WHERE user_controller_id = '{1}'", SqlEscape(strPos), SqlEscape(strUserId_));
            da.UpdateInfoData(strCmd);
        }

        /// <summary>
        /// Full-screen start clears the stored rectangle for this user.
        /// </summary>
        private void ResetPosSize()
        {
            string strCmd = String.Format("UPDATE privilege_controller_user SET emap_pos='{0}' WHERE user_controller_id = '{1}'", "", SqlEscape(strUserId_));
            da.UpdateInfoData(strCmd);
        }

        private void AdvNewPlayer_Move(object sender, EventArgs e)
        {
            // Video-wall windows are placed from monitor ids, so their moves are not stored.
            if (strTVWallMonitorIDs == "")
            {
                SetCurrentPosSize();
            }
        }
        #endregion
    }
}
