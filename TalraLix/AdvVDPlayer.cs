/*
 * Shows live camera video in a grid of decoder cells that follows a shared selection table and an
 * event log. At load it lays out the NVR's preset areas when an NVR id is given, otherwise the
 * device or area from the arguments. After that a one-second timer polls, under syncRoot, the
 * selection row for area, device, hover, PTZ and preset changes, and the status log for new
 * events. Each query sets iChannels_, which SetLayoutView turns into a grid size. Grid rebuilds,
 * borders and pauses are handed to the UI thread through UIThreadWork, and each rebuild first
 * closes every decoder in lstVDChannelPlay.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using AxVideoDecoderLib;
using DataAccessLibrary;
using CMS.Utility;
using Jacksonsoft;
using TalraLix.Properties;

namespace TalraLix
{
    /// <summary>
    /// Decoder-based twin of AdvNewPlayer: the same arguments, config, queries, selection and
    /// event polling and window placement, with each cell shown by a video decoder object opened
    /// as the sequence page opens its tiles.
    /// </summary>
    public partial class AdvVDPlayer : Form
    {
        /// <summary>
        /// One entry per grid cell with a decoder. Decoders are matched back by their Name, which
        /// holds the DeviceId.
        /// </summary>
        private List<ChannelVDPlay> lstVDChannelPlay = new List<ChannelVDPlay>();
        /// <summary>
        /// Camera count of the last query, which drives the grid size. It is set by
        /// GetSingleDeviceInfo, GetAreaDevice and DoPlayPreSettingDevice.
        /// </summary>
        public int iChannels_ = 0;

        private MySQL_DataAccess da = new MySQL_DataAccess();

        /// <summary>
        /// Held for a whole timer poll, so two Elapsed calls on pool threads cannot run their
        /// queries and layout choices at the same time.
        /// </summary>
        private object syncRoot = new object();

        System.Timers.Timer tCheckEMAP;

        public bool bIsShow = false;

        /// <summary>
        /// The Pre fields hold what the previous poll read and the Current fields what this poll
        /// read. GetCurrentSelections compares each pair and then copies Current into Pre. Area and
        /// device start as the argument ids in both, so the first poll does not reload a layout
        /// that already shows the selected ids.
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
        private int iScreenId = 0;

        /// <summary>
        /// These defaults are replaced by the config values in the constructor. The live flag
        /// decides both the startup layout and whether each poll reads selections.
        /// </summary>
        private bool bNeedMonitorLive_ = true;
        private bool bNeedMonitorEvent_ = false;
        private string ConnectionType_ = "MULTICAST";

        /// <summary>
        /// Device id of the last event row taken by GetCurrentEvent; DoPlayEventChannel lays out
        /// that device.
        /// </summary>
        string strCurrentEventDeviceId_ = "0";

        public Configuration config = ConfigurationManager.OpenExeConfiguration("TalraLix.exe");

        Image imgVloss;
        Image imgOperating;

        /// <summary>
        /// Full mode unless argument [5] says otherwise: the designer's borderless, maximized
        /// window placed on one screen.
        /// </summary>
        private bool bIsFull_ = true;
        /// <summary>
        /// A non-zero NVR id makes Load build the preset area layout from nvr_setting instead of
        /// the selection layout.
        /// </summary>
        private int iNVRid = 0;

        private string strWindowPos = "";

        private string strSelectionIp_ = "127.0.0.1";
        private string strSelectionPort_ = "3306";

        private string strTVWallMonitorIDs = "";

        /// <summary>
        /// Highest av_status_log rowid already taken. It is kept as text and passed back as a query
        /// parameter, so "0" means every row counts as new.
        /// </summary>
        private string strCurrentRowId_ = "0";

        DataTable dtDircetDevice = new DataTable();

        /// <summary>
        /// One table of camera rows per preset area, in play_path order. DoPlayPreSettingDevice
        /// fills it and SetLayoutByPreSetting reads it.
        /// </summary>
        List<DataTable> lstPlayAreaDevices = new List<DataTable>();

        /// <summary>
        /// True while DoPlayEventChannel runs. An event found during that time has already moved
        /// strCurrentRowId_ forward, so it is used up without getting its own layout.
        /// </summary>
        private bool bIsEventPlaying = false;

        /// <summary>
        /// Opens the decoders with the connection type, the direct cameras and the OSD of the user.
        /// </summary>
        private VDLiveOpener vdOpener;

        public AdvVDPlayer(string[] arr)
        {
            // Same arguments as AdvNewPlayer: [0] screen index, [1] area id, [2] device id, [3]
            // group id, [4] user id, [5] full-screen flag, [6] NVR id, [7] window position
            // "x,y,w,h", [8] video-wall monitor ids. Each one after [0] is optional.
            if (arr.Length != 0)
            {
                // Argument [0] picks the screen for full mode; text that is not a number throws
                // FormatException out of the constructor.
                iScreenId = Convert.ToInt32(arr[0]);

                // Area and device ids are taken only as a pair. With exactly two arguments the
                // second one is ignored and both ids stay "0".
                if (arr.Length > 2)
                {
                    strCurrentAreaId = arr[1];
                    strCurrentDeviceId = arr[2];
                    strPreAreaId = arr[1];
                    strPreDeviceId = arr[2];
                    if (arr.Length > 3) strCurrentGroupId = arr[3];
                    if (arr.Length > 4) strUserId_ = arr[4];
                    // Convert.ToBoolean accepts "True" or "False" in any letter case; any other
                    // text throws.
                    if (arr.Length > 5) bIsFull_ = Convert.ToBoolean(arr[5]);
                    if (arr.Length > 6) iNVRid = Convert.ToInt32(arr[6]);
                    if (arr.Length > 7) strWindowPos = arr[7];
                    if (arr.Length > 8) strTVWallMonitorIDs = arr[8];
                }
                // The designer sets a borderless, maximized, manually placed window. The branches
                // below keep that for full mode or undo it for windowed mode.
                InitializeComponent();

                if (bIsFull_)
                {
                    // Fills the working area of screen iScreenId, which must be below the screen
                    // count or AllScreens throws. The user's stored position is then cleared.
                    SetWindowPosition(iScreenId);
                    ResetPosSize();
                }
                else
                {
                    // The handler that stores the position is attached only in windowed mode, so
                    // full-screen windows do not write one.
                    this.Move += new EventHandler(AdvVDPlayer_Move);

                    FormBorderStyle = FormBorderStyle.Sizable;
                    WindowState = FormWindowState.Normal;

                    // With no position the window is centered. Otherwise, without monitor ids,
                    // "x,y,w,h" sets location and size; for example "100,50,800,600" puts the
                    // top-left at (100,50) with an 800x600 window.
                    if (strWindowPos == "")
                        StartPosition = FormStartPosition.CenterScreen;
                    else
                    {
                        if (strTVWallMonitorIDs == "")
                        {
                            string[] arrW = strWindowPos.Split(',');

                            StartPosition = FormStartPosition.Manual;

                            Location = new Point(Convert.ToInt32(arrW[0]), Convert.ToInt32(arrW[1]));
                            Size = new Size(Convert.ToInt32(arrW[2]), Convert.ToInt32(arrW[3]));
                        }
                        else
                        {
                            // With monitor ids the window covers the area computed from them, and
                            // the x,y,w,h values are not read.
                            OpenAsTVWall(strTVWallMonitorIDs);
                        }
                    }
                    TopMost = true;
                }

                // The keys must exist in the exe's config, as for AdvNewPlayer.
                bNeedMonitorLive_ = Convert.ToBoolean(config.AppSettings.Settings["MonitorLive"].Value);
                bNeedMonitorEvent_ = Convert.ToBoolean(config.AppSettings.Settings["MonitorEvent"].Value);
                ConnectionType_ = config.AppSettings.Settings["ConnectionType"].Value;

                // Must run before the opener is built: GetDirectDevices assigns a new table, and
                // the opener keeps the reference it was given.
                GetDirectDevices();
                vdOpener = new VDLiveOpener(ConnectionType_, dtDircetDevice, "[TALRALIX]");
                // OSD settings are read for strUserId_, which stays "0" when no user argument was
                // given.
                vdOpener.GetOsdSetting(da, strUserId_);

                // Starts from the newest existing rowid, so events logged before this window
                // opened do not change the layout.
                if (bNeedMonitorEvent_)
                    GetCurrentEventRowId();

                // Loaded once and shared by every cell panel as its background.
                imgVloss = Resources.vloss;
                imgOperating = Resources.operating;

                // Selection and event poll every 1 s on a pool thread, started in Load.
                tCheckEMAP = new System.Timers.Timer(1000);
                // Elapsed runs on a pool thread. The timer is started at the end of Load and
                // stopped when closing hides the form.
                tCheckEMAP.Elapsed += new System.Timers.ElapsedEventHandler(tCheckEMAP_Elapsed);
            }
        }

        #region Window position
        private void OpenAsTVWall(string strMonitorIDs)
        {
            int iTop;
            int iLeft;
            int iWidth;
            int iHeight;
            TVWallDisplay.SetWindowPositionTVWall(strMonitorIDs, out iLeft, out iTop, out iWidth, out iHeight);

            // The height is reduced by the distance from the window top to the client-area top.
            // For example, a returned height of 1080 with a 31-pixel title gives 1049.
            Rectangle rectangle = this.RectangleToScreen(this.ClientRectangle);
            int titleHeight = rectangle.Top - this.Top;

            this.Height = iHeight - titleHeight;
            this.Left = iLeft;
            this.Top = iTop;
            this.Width = iWidth;
        }

        private void SetWindowPosition(int iScreenID)
        {
            Screen s = Screen.AllScreens[iScreenID];
            this.Left = s.WorkingArea.Left;
            this.Top = s.WorkingArea.Top;
            this.Width = s.WorkingArea.Width;
            this.Height = s.WorkingArea.Height;
        }

        /// <summary>
        /// Writes "x,y,w,h", the same format the constructor reads from argument [7], for this user
        /// on every Move event.
        /// </summary>
        private void SetCurrentPosSize()
        {
            String strPos = String.Format("{0},{1},{2},{3}", Location.X.ToString(), Location.Y.ToString(), Size.Width, Size.Height);
            // The UPDATE goes through the same call as the queries; its returned data is not used.
            da.GetInfoData("UPDATE privilege_controller_user SET emap_pos=@p0 WHERE user_controller_id = @p1", strPos, strUserId_);
        }

        private void ResetPosSize()
        {
            da.GetInfoData("UPDATE privilege_controller_user SET emap_pos=@p0 WHERE user_controller_id = @p1", "", strUserId_);
        }

        private void AdvVDPlayer_Move(object sender, EventArgs e)
        {
            // Video-wall windows are placed from monitor ids, so their position is not stored.
            if (strTVWallMonitorIDs == "")
                SetCurrentPosSize();
        }
        #endregion

        #region Data Query
        /// <summary>
        /// Shared column list, ending in a space so FROM can follow. C.DeviceId becomes the primary
        /// key and the decoder name; the device_id put before this list is what AddVDChannel checks
        /// for "0".
        /// </summary>
        private const string strDeviceColumns = "A.device_name, A.device_args, C.DeviceId, C.SourceUserId, C.SourceUserPw, C.SourcePort, C.SourceIp, C.SourceCh, C.ScaledSourceCh, " +
                                                "C.StreamingState, C.ScaledStreamingState, C.is_multicast, C.multicastIp_pc, C.multicastPort_pc, " +
                                                "D.device_group_id, D.is_NVR, D.best_quality, D.high_quality, D.middle_quality, D.remote_quality, D.is_PTZ, D.device_channels ";

        /// <summary>
        /// Direct-access cameras keyed by DeviceId. For a listed camera, its address and PTZ flag
        /// override the area row.
        /// </summary>
        private void GetDirectDevices()
        {
            // Rows with an empty device_group_id are left out. Because of the LEFT JOIN, a group
            // id with no group row gives null quality and PTZ columns.
            string strCmd = "SELECT A.DeviceId, A.SourceIp, A.SourcePort, A.SourceUserId, A.SourceUserPw, B.best_quality, B.high_quality, B.middle_quality, B.remote_quality, B.is_PTZ " +
                            "FROM privilege_device_camera_direct AS A " +
                            "LEFT JOIN privilege_device_group AS B " +
                            "ON A.device_group_id = B.device_group_id " +
                            "WHERE A.device_group_id != '' " +
                            "ORDER BY A.rowid ASC";
            dtDircetDevice = da.GetInfoData(strCmd).Tables[0];

            // The DeviceId key lets DoPresetCamera use Rows.Contains and Rows.Find. Duplicate or
            // null DeviceId values make setting PrimaryKey throw.
            DataColumn[] columnPrimaryKey = new DataColumn[1];
            columnPrimaryKey[0] = dtDircetDevice.Columns["DeviceId"];
            dtDircetDevice.PrimaryKey = columnPrimaryKey;
        }

        /// <summary>
        /// With no matching device the table is empty while iChannels_ stays 1; every caller checks
        /// the row count before laying out.
        /// </summary>
        private DataTable GetSingleDeviceInfo(string strDeviceId)
        {
            string strCmd = "SELECT B.device_id, " + strDeviceColumns +
                            "FROM privilege_device AS A " +
                            "LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id " +
                            "LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId " +
                            "LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id ";
            DataTable dt = da.GetInfoData(strCmd + "WHERE A.device_id = @p0", strDeviceId).Tables[0];

            // A "/ch0" row stands for the whole recorder and is replaced by its other channels.
            iChannels_ = 1;
            if (dt.Rows.Count > 0 && dt.Rows[0]["SourceCh"].ToString() == "/ch0")
            {
                DataRow dr = dt.Rows[0];
                // The recorder's other channels are found by the same SourceIp and SourcePort. A
                // "/ch0" device with eight other channels gives eight rows and a 3x3 grid.
                dt = da.GetInfoData(strCmd + "WHERE C.SourceIp=@p0 AND C.SourcePort=@p1 AND SourceCh!=@p2 ORDER BY A.device_id",
                                    dr["SourceIp"].ToString(), dr["SourcePort"].ToString(), "/ch0").Tables[0];
                iChannels_ = dt.Rows.Count;
            }
            return dt;
        }

        private DataTable GetAreaDevice(string strAreaId)
        {
            DataTable dt;
            // Area "0" shows the first 24 NVR channels by device_id. Both exclude "/ch0" rows.
            if (strAreaId == "0")
            {
                dt = da.GetInfoData("SELECT B.device_id, " + strDeviceColumns +
                                    "FROM privilege_device AS A " +
                                    "LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id " +
                                    "LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId " +
                                    "LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id " +
                                    "WHERE C.SourceCh != '/ch0' AND D.is_nvr = '1' " +
                                    "ORDER BY A.device_id LIMIT 0, 24").Tables[0];
            }
            else
            {
                // Devices mapped to the area. Mappings without an avmediaserver row drop out,
                // because a null SourceCh does not satisfy != '/ch0'.
                dt = da.GetInfoData("SELECT B.device_id, " + strDeviceColumns +
                                    "FROM privilege_device_area_mapping AS M " +
                                    "LEFT JOIN privilege_device AS A ON M.device_id = A.device_id " +
                                    "LEFT JOIN privilege_device_additional AS B ON M.device_id = B.device_id " +
                                    "LEFT JOIN avmediaserver AS C ON M.device_id = C.DeviceId " +
                                    "LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id " +
                                    "WHERE M.area_id = @p0 AND C.SourceCh != '/ch0'", strAreaId).Tables[0];
            }

            // A device mapped twice to the area makes setting the DeviceId key throw, because
            // primary key values must be unique.
            DataColumn[] columnPrimaryKey = new DataColumn[1];
            columnPrimaryKey[0] = dt.Columns["DeviceId"];
            dt.PrimaryKey = columnPrimaryKey;
            // May be 0. Callers then skip the layout, so the current grid stays, while startup
            // shows the placeholder instead.
            iChannels_ = dt.Rows.Count;
            return dt;
        }

        /// <summary>
        /// Always returns true. It fills the five change flags from the first row of the remote
        /// selections table and then moves Current into Pre, so each change is acted on in one poll
        /// only.
        /// </summary>
        private bool GetCurrentSelections(out bool bNeedChangeArea, out bool bNeedChangeDevice, out bool bNeedChangeHover, out int iShowHintIndex, out bool bNeedPresetCamera)
        {
            bNeedChangeArea = false;
            bNeedChangeDevice = false;
            bNeedChangeHover = false;
            bNeedPresetCamera = false;
            iShowHintIndex = 0;

            // selections is read from the selection database, only its first row.
            DataTable dt = da.GetRemoteInfoData("SELECT * FROM selections", strSelectionIp_, strSelectionPort_).Tables[0];
            // With no row the Current values keep their previous values, so nothing is flagged as
            // changed.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                strCurrentAreaId = dr["areaid"].ToString();
                strCurrentDeviceId = dr["deviceid"].ToString();
                strCurrentHoverDeviceId = dr["mousehover"].ToString();
                strCurrentPTZId = dr["ptz"].ToString();
                strCurrentPresetId = dr["presetid"].ToString();
            }

            // A new area or device other than "0" is shown, as in AdvNewPlayer; the first poll
            // compares with the area and device of the arguments.
            if (strCurrentAreaId != "0" && strPreAreaId != strCurrentAreaId)
                bNeedChangeArea = true;
            // Device "0" never triggers a change, so clearing the device selection does not by
            // itself bring back the area layout.
            if (strCurrentDeviceId != "0" && strPreDeviceId != strCurrentDeviceId)
                bNeedChangeDevice = true;

            // 1: a new PTZ id pauses that camera; 2: PTZ back to "0" resumes paused cells.
            if (strCurrentPTZId != "0")
            {
                if (strPrePTZId != strCurrentPTZId)
                    iShowHintIndex = 1;
            }
            else if (strPrePTZId != "0")
                iShowHintIndex = 2;

            // A preset runs when its id changes to something other than "0". Choosing the same
            // preset again has no effect until the id changes in between.
            if (strCurrentPresetId != "0" && strCurrentPresetId != strPrePresetId)
                bNeedPresetCamera = true;

            // Any change, including a change back to "0", repaints the frames, so every cell that
            // does not match goes back to white.
            if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                bNeedChangeHover = true;

            // Stored after all comparisons so that the next poll compares with this one.
            strPreAreaId = strCurrentAreaId;
            strPreDeviceId = strCurrentDeviceId;
            strPreHoverDeviceId = strCurrentHoverDeviceId;
            strPrePTZId = strCurrentPTZId;
            strPrePresetId = strCurrentPresetId;
            return true;
        }

        /// <summary>
        /// Takes only the first returned row after the last rowid, moves strCurrentRowId_ to it and
        /// records its device for DoPlayEventChannel.
        /// </summary>
        private bool GetCurrentEvent()
        {
            bool bIsEventExist = false;
            DataTable dt = da.GetInfoData("SELECT * FROM av_status_log WHERE rowid > @p0", strCurrentRowId_).Tables[0];
            if (dt.Rows.Count > 0)
            {
                strCurrentRowId_ = dt.Rows[0]["rowid"].ToString();
                strCurrentEventDeviceId_ = dt.Rows[0]["device_id"].ToString();
                bIsEventExist = true;
            }
            return bIsEventExist;
        }

        private void GetCurrentEventRowId()
        {
            // With an empty log strCurrentRowId_ stays "0", so the first row logged later counts
            // as new.
            DataTable dt = da.GetInfoData("SELECT * FROM av_status_log ORDER BY rowid DESC LIMIT 0, 1").Tables[0];
            if (dt.Rows.Count > 0)
                strCurrentRowId_ = dt.Rows[0]["rowid"].ToString();
        }
        #endregion

        #region Selections and events
        void tCheckEMAP_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (syncRoot)
            {
                if (bNeedMonitorLive_)
                    DoCheckLive();

                // Reached only when a new event row exists; GetCurrentEvent has already moved the
                // rowid forward before the layout call.
                if (bNeedMonitorEvent_ && GetCurrentEvent())
                    DoPlayEventDevice("Changing to Event..");
            }
        }

        private void DoCheckLive()
        {
            bool bNeedChangeArea = false;
            bool bNeedChangeDevice = false;
            bool bNeedChangeHover = false;
            bool bNeedPresetCamera = false;
            int idoChangeToHint = 0;
            // GetCurrentSelections always returns true, so the flags below are checked on every
            // poll.
            if (GetCurrentSelections(out bNeedChangeArea, out bNeedChangeDevice, out bNeedChangeHover, out idoChangeToHint, out bNeedPresetCamera))
            {
                // The preset command goes to the device before any layout change in the same poll.
                if (bNeedPresetCamera)
                    DoPresetCamera();

                // A new device takes priority over a new area, as at start.
                if (bNeedChangeDevice)
                    WaitWindow.Show(DoPlaySingleChannel, "Changing to Device..");
                else if (bNeedChangeArea)
                    WaitWindow.Show(DoPlayAllChannel, "Changing Area..");

                if (bNeedChangeHover)
                    DoChangeChannelBorder(strCurrentHoverDeviceId);

                // 1 pauses the cell of the new PTZ id; 2 resumes every paused cell after PTZ
                // returns to "0".
                if (idoChangeToHint == 1)
                    DoChangeToHint();
                else if (idoChangeToHint == 2)
                    DoContinuePlaying();
            }
        }

        /// <summary>
        /// Sends the preset to strCurrentDeviceId, not to the PTZ id. For a "/ch0" recorder,
        /// GetSingleDeviceInfo returns its first other channel, and that row is used.
        /// </summary>
        private void DoPresetCamera()
        {
            DataTable dt = GetSingleDeviceInfo(strCurrentDeviceId);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // For a direct-access camera its own row, with address and PTZ flag, is sent
                // instead of the area row.
                if (dtDircetDevice.Rows.Contains(strCurrentDeviceId))
                    dr = dtDircetDevice.Rows.Find(strCurrentDeviceId);

                // Preset ids in selections are 1-based, the device command 0-based.
                OCXPTZLib ocx = new OCXPTZLib();
                // For example, preset "3" sends "2". Text that is not a number throws
                // FormatException.
                ocx.ExecDeviceCmd(dr, (Convert.ToInt32(strCurrentPresetId) - 1).ToString());
            }
        }

        private void DoChangeChannelBorder(string strCurrentHover)
        {
            UIThreadWork(this, delegate()
                {
                    // The panel shows as a red frame round its docked decoder through its padding.
                    foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
                    {
                        // Every cell is repainted, so only the cell whose DeviceId matches the
                        // hover id keeps the frame.
                        if (cvdp.strDeviceId == strCurrentHover)
                        {
                            cvdp.pVD.BackColor = Color.Red;
                            cvdp.pVD.Padding = new Padding(3);
                        }
                        else
                        {
                            cvdp.pVD.BackColor = Color.White;
                            cvdp.pVD.Padding = new Padding(0);
                        }
                    }
                });
        }

        /// <summary>
        /// DoChangeToHint : the PTZ camera's live view is closed and the panel shows "operating".
        /// </summary>
        private void DoChangeToHint()
        {
            UIThreadWork(this, delegate()
                {
                    foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
                    {
                        // The bIsPause check stops a second pause and a second label on the same
                        // cell. Moving PTZ from one camera to another leaves the first one paused
                        // until PTZ returns to "0".
                        if (cvdp.strDeviceId == strCurrentPTZId && !cvdp.bIsPause)
                        {
                            cvdp.bIsPause = true;
                            cvdp.DVObj.get_LiveClose(0);
                            cvdp.DVObj.Visible = false;
                            cvdp.pVD.BackgroundImage = this.imgOperating;

                            // Named lblHint so that DoContinuePlaying can remove it by key.
                            Label lblHint = new Label();
                            lblHint.Name = "lblHint";
                            lblHint.Dock = DockStyle.Bottom;
                            lblHint.ForeColor = Color.White;
                            lblHint.BackColor = Color.Black;
                            lblHint.TextAlign = ContentAlignment.BottomCenter;
                            lblHint.Font = new System.Drawing.Font("PMingLiU", 10.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
                            lblHint.Text = "This device is being controlled.";
                            cvdp.pVD.Controls.Add(lblHint);
                        }
                    }
                });
        }

        /// <summary>
        /// DoContinuePlaying : every paused cell is opened again.
        /// </summary>
        private void DoContinuePlaying()
        {
            UIThreadWork(this, delegate()
                {
                    foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
                    {
                        if (cvdp.bIsPause)
                        {
                            cvdp.pVD.Controls.RemoveByKey("lblHint");
                            cvdp.pVD.BackgroundImage = this.imgVloss;
                            cvdp.DVObj.Visible = true;
                            cvdp.bIsPause = false;
                            // bNeedPlay must be set again, or DoPlayTargetVD returns without
                            // opening the live view.
                            cvdp.bNeedPlay = true;
                            DoPlayTargetVD(cvdp);
                        }
                    }
                });
        }

        private void DoPlayEventDevice(string strMsg)
        {
            // Skipped while an event layout is still running.
            if (!bIsEventPlaying)
            {
                WaitWindow.Show(DoPlayEventChannel, strMsg);
            }
        }

        public void DoPlayEventChannel(object sender, WaitWindowEventArgs e)
        {
            // Cleared on return, but only when GetSingleDeviceInfo and SetLayoutView finish
            // without throwing.
            bIsEventPlaying = true;
            DataTable dt = GetSingleDeviceInfo(strCurrentEventDeviceId_);
            Debug.WriteLine(String.Format("Playing Event Device Id -> {0}", strCurrentEventDeviceId_));
            // An unknown device gives no rows, and the current layout stays.
            if (dt.Rows.Count > 0)
                SetLayoutView(dt);

            bIsEventPlaying = false;
        }

        public void DoPlaySingleChannel(object sender, WaitWindowEventArgs e)
        {
            // Like the other two Do...Channel methods: the query sets iChannels_, and
            // SetLayoutView reads it straight away.
            DataTable dt = GetSingleDeviceInfo(strCurrentDeviceId);
            if (dt.Rows.Count > 0)
                SetLayoutView(dt);
        }

        public void DoPlayAllChannel(object sender, WaitWindowEventArgs e)
        {
            DataTable dt = GetAreaDevice(strCurrentAreaId);
            if (dt.Rows.Count > 0)
                SetLayoutView(dt);
        }
        #endregion

        #region Layout
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            // BeginInvoke queues the work without waiting, so a caller on the timer thread returns
            // before the grid changes; on the UI thread the work runs at once.
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code();
        }

        /// <summary>
        /// The grid sizes of AdvNewPlayer: the smallest with columns equal to rows or one more,
        /// except 2 which gives 2x2. For example 5 gives 3x2 and 17 gives 5x4. A count of 0 or
        /// above iMax gives false.
        /// </summary>
        private static bool GetGridSize(int iCount, int iMax, out int iX, out int iY)
        {
            iX = 0;
            iY = 0;
            if (iCount < 1 || iCount > iMax)
                return false;
            iX = (int)Math.Ceiling(Math.Sqrt(iCount));
            // For 2: iX is 2 and iCount > 2 fails, so 2x2. For 6: iX is 3 and 3*2 >= 6, so 3x2.
            // For 10: iX is 4 and 4*3 >= 10, so 4x3.
            iY = (iCount > 2 && iX * (iX - 1) >= iCount) ? iX - 1 : iX;
            return true;
        }

        private void DoPlayInitialDevices()
        {
            DataTable dt;
            // A device from the arguments takes priority over the area; no rows for either gives
            // the single placeholder cell.
            if (strCurrentDeviceId != "0")
                dt = GetSingleDeviceInfo(strCurrentDeviceId);
            else
                dt = GetAreaDevice(strCurrentAreaId);

            if (dt.Rows.Count > 0)
                SetLayoutView(dt);
            else
                SetupInitialGUI();
        }

        public void SetLayoutView(DataTable dt)
        {
            int iX;
            int iY;
            // The grid size comes from iChannels_, set by the query just before. It is worked out
            // on the calling thread and passed into the UI delegate by capture.
            GetGridSize(iChannels_, 100, out iX, out iY);
            UIThreadWork(this, delegate()
                {
                    SetupGUI(iX, iY, dt);
                });
        }

        private TableLayoutPanel NewGrid(int iX, int iY, TableLayoutPanelCellBorderStyle style)
        {
            TableLayoutPanel tlp = new TableLayoutPanel();
            tlp.BackColor = Color.Black;
            tlp.Dock = DockStyle.Fill;
            tlp.CellBorderStyle = style;
            tlp.Margin = new Padding(0);

            // Percent styles split the space evenly; for example, 3 columns get 33.33% each.
            tlp.ColumnCount = iX;
            for (int i = 0; i < iX; i++)
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iX));

            tlp.RowCount = iY;
            for (int i = 0; i < iY; i++)
                tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iY));
            return tlp;
        }

        public void SetupInitialGUI()
        {
            // The decoders are closed first because DoStopAllChannel disposes their panels, which
            // sit inside the grid removed next.
            DoStopAllChannel();
            Controls.Remove(tlpLive);
            tlpLive = NewGrid(1, 1, TableLayoutPanelCellBorderStyle.Inset);

            // A decoder-less cell showing only the vloss image; it is not added to
            // lstVDChannelPlay.
            Panel pVD = new Panel();
            pVD.Dock = DockStyle.Fill;
            pVD.Margin = new Padding(0);
            pVD.Name = "0";
            pVD.BackgroundImage = this.imgVloss;
            pVD.BackgroundImageLayout = ImageLayout.Stretch;
            tlpLive.Controls.Add(pVD, 0, 0);

            Controls.Add(tlpLive);
        }

        public void SetupGUI(int iX, int iY, DataTable dt)
        {
            DoStopAllChannel();

            Controls.Remove(tlpLive);
            tlpLive.Dispose();
            tlpLive = NewGrid(iX, iY, TableLayoutPanelCellBorderStyle.Inset);
            Controls.Add(tlpLive);

            // Cells past iChannels_ stay empty, as do cells whose row fails to open.
            int iDeviceRows = 0;
            // Cells are filled left to right, then top to bottom. Five devices on 3x2 fill all of
            // row 0 and the first two cells of row 1.
            for (int i = 0; i < tlpLive.RowCount; i++)
            {
                for (int j = 0; j < tlpLive.ColumnCount; j++)
                {
                    if (iDeviceRows < iChannels_)
                        AddVDChannel(tlpLive, dt.Rows[iDeviceRows], j, i);
                    iDeviceRows++;
                }
            }
        }

        /// <summary>
        /// Load the play areas preset for the NVR and lay them out
        /// </summary>
        private void DoPlayPreSettingDevice()
        {
            DataTable dt = da.GetInfoData("SELECT * FROM nvr_setting WHERE nvr_id=@p0", iNVRid).Tables[0];

            if (dt.Rows.Count > 0)
            {
                // play_path is a comma list of camera counts, each taking the next slice of the
                // NVR's camera mapping in rowid order.
                string[] arrPath = dt.Rows[0]["play_path"].ToString().Split(',');
                // For example, "4,4,4,4" gives four areas taking mapping rows 0-3, 4-7, 8-11 and
                // 12-15, and iChannels_ ends at 16.
                int iStart = 0;
                for (int i = 0; i < arrPath.Length; i++)
                {
                    int iCount = Convert.ToInt32(arrPath[i]);
                    // LIMIT @p1, @p2 is offset then count, so each area starts where the previous
                    // one ended.
                    DataTable dtArea = da.GetInfoData("SELECT N.device_id, " + strDeviceColumns +
                                                      "FROM nvr_camera_mapping AS N " +
                                                      "LEFT JOIN privilege_device AS A ON N.device_id = A.device_id " +
                                                      "LEFT JOIN avmediaserver AS C ON N.device_id = C.DeviceId " +
                                                      "LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id " +
                                                      "WHERE N.nvr_id=@p0 ORDER BY N.rowid ASC LIMIT @p1, @p2", iNVRid, iStart, iCount).Tables[0];
                    iStart += iCount;
                    lstPlayAreaDevices.Add(dtArea);
                }
                // The sum of all slices; SetLayoutByPreSetting sizes each area's grid by that
                // area's own row count.
                iChannels_ = iStart;
            }

            // Without a setting row there is no area: a single empty placeholder cell.
            UIThreadWork(this, delegate()
                {
                    if (lstPlayAreaDevices.Count > 0)
                        SetLayoutByPreSetting();
                    else
                        SetupInitialGUI();
                });
        }

        /// <summary>
        /// 6 areas give 3x2, 4 give 2x2, any other count 1x1 with only the first area. Each area
        /// gets its own grid of up to 4x4.
        /// </summary>
        private void SetLayoutByPreSetting()
        {
            // Layout stays suspended while the nested grids are built and is run once at the end.
            this.SuspendLayout();
            DoStopAllChannel();

            Controls.Remove(tlpLive);
            int iSubPanelX = 1;
            int iSubPanelY = 1;
            // Any count other than 6 or 4 gives 1x1, so with five areas only the first is shown.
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
            tlpLive = NewGrid(iSubPanelX, iSubPanelY, TableLayoutPanelCellBorderStyle.None);

            int iArea = 0;
            for (int y = 0; y < iSubPanelY; y++)
            {
                for (int x = 0; x < iSubPanelX; x++)
                {
                    // Areas are taken in the same left-to-right, top-to-bottom order as the cells.
                    DataTable dt = lstPlayAreaDevices[iArea];
                    int iSubClmX;
                    int iSubClmY;
                    // An area with no rows or more than 16 gets 1x1; with more than 16 rows only
                    // its first camera is shown, because only grid cells are filled.
                    if (!GetGridSize(dt.Rows.Count, 16, out iSubClmX, out iSubClmY))
                    {
                        iSubClmX = 1;
                        iSubClmY = 1;
                    }
                    TableLayoutPanel vtlpSub = NewGrid(iSubClmX, iSubClmY, TableLayoutPanelCellBorderStyle.Inset);
                    tlpLive.Controls.Add(vtlpSub, x, y);

                    int iDeviceRows = 0;
                    for (int i = 0; i < vtlpSub.RowCount; i++)
                    {
                        for (int j = 0; j < vtlpSub.ColumnCount; j++)
                        {
                            if (iDeviceRows < dt.Rows.Count)
                                AddVDChannel(vtlpSub, dt.Rows[iDeviceRows], j, i);
                            iDeviceRows++;
                        }
                    }
                    iArea++;
                }
            }

            Controls.Add(tlpLive);
            this.ResumeLayout(true);
        }

        /// <summary>
        /// One cell: a panel showing vloss behind its decoder. A row with device_id "0" or no
        /// device group leaves the cell empty.
        /// </summary>
        private void AddVDChannel(TableLayoutPanel tlp, DataRow dr, int x, int y)
        {
            // A failure on one row is written to the debug output, and the remaining cells are
            // still built.
            try
            {
                if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                {
                    int iChannel = VDLiveOpener.GetDevicChNum(dr);
                    Panel pVD = new Panel();
                    pVD.Dock = DockStyle.Fill;
                    pVD.Margin = new Padding(0);
                    pVD.BackColor = Color.Black;
                    pVD.BackgroundImage = this.imgVloss;
                    pVD.BackgroundImageLayout = ImageLayout.Stretch;

                    AxVideoDecoderObj axVD = new AxVideoDecoderObj();
                    ((System.ComponentModel.ISupportInitialize)(axVD)).BeginInit();
                    axVD.Margin = new Padding(0);
                    axVD.Dock = DockStyle.Fill;
                    axVD.Name = dr["DeviceId"].ToString();
                    pVD.Controls.Add(axVD);
                    ((System.ComponentModel.ISupportInitialize)(axVD)).EndInit();
                    axVD.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobj_OnLiveInfo);
                    tlp.Controls.Add(pVD, x, y);

                    ChannelVDPlay cvdp = new ChannelVDPlay();
                    cvdp.pVD = pVD;
                    cvdp.DVObj = axVD;
                    cvdp.drOriginChInfo = dr;
                    cvdp.strDeviceBackupId = "0";
                    cvdp.iTableX = x;
                    cvdp.iTableY = y;
                    cvdp.iChannel = iChannel;
                    cvdp.strDeviceId = dr["DeviceId"].ToString();
                    cvdp.strDeviceName = dr["device_name"].ToString();
                    // A null device_args leaves strStreamSource at its default.
                    if (dr["device_args"] != DBNull.Value)
                        cvdp.strStreamSource = dr["device_args"].ToString();
                    cvdp.bNeedPlay = true;
                    cvdp.bIsPlayBackup = false;
                    cvdp.bCoverNeedShowLive = vdOpener.CheckifNeedCover(dr);
                    // The cell is listed before it is played, so DoStopAllChannel still closes it
                    // if opening throws.
                    lstVDChannelPlay.Add(cvdp);

                    DoPlayTargetVD(cvdp);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.Source);
                Debug.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes and releases every decoder and disposes its panel.
        /// </summary>
        public void DoStopAllChannel()
        {
            // Each cell has its own try, so one decoder that fails to close does not stop the
            // others.
            foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
            {
                try
                {
                    cvdp.DVObj.get_LiveClose(0);
                    cvdp.DVObj.get_Release(0);
                    cvdp.pVD.Dispose();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
            // A new list replaces the old one, so cells whose close failed are dropped too.
            lstVDChannelPlay = new List<ChannelVDPlay>();
        }
        #endregion

        #region Decoder
        /// <summary>
        /// Opens the cell's live view when it is marked as needing play.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp)
        {
            // The flag stops a second open of the same cell; DoContinuePlaying sets it again
            // before resuming.
            if (!cvdp.bNeedPlay)
                return;

            // The opener opens the live view on the decoder with the cell's row, name and cover
            // flag, and returns the RTSP path, which the cell keeps.
            cvdp.uRTSPPath = vdOpener.DoPlayTargetVD(cvdp.DVObj, cvdp.drOriginChInfo, cvdp.strDeviceName, cvdp.bCoverNeedShowLive);
            cvdp.bNeedPlay = false;
        }

        private void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            // Too many logins: the decoder is hidden and its panel says so.
            if (e.theInfo.Contains("Too many user login"))
            {
                AxVideoDecoderObj vdobj = sender as AxVideoDecoderObj;
                UIThreadWork(this, delegate()
                    {
                        // The search runs on the UI thread against the list as it is then; a
                        // decoder already dropped by a rebuild finds no cell, and nothing changes.
                        ChannelVDPlay cvdp = lstVDChannelPlay.Find(cvp => cvp.DVObj == vdobj);
                        if (cvdp != null)
                        {
                            vdobj.Visible = false;
                            cvdp.pVD.BackgroundImage = Resources.too_many_users;
                            cvdp.pVD.BackgroundImageLayout = ImageLayout.Zoom;
                        }
                    });
            }
        }
        #endregion

        #region Load and close
        private void AdvVDPlayer_Load(object sender, EventArgs e)
        {
            bIsShow = true;

            // A configured NVR layout takes priority over the area and device selection.
            if (iNVRid == 0)
            {
                // With live monitoring off the placeholder is shown, and the polls check only
                // events, if that is enabled.
                if (bNeedMonitorLive_)
                    DoPlayInitialDevices();
                else
                    SetupInitialGUI();
            }
            else
                DoPlayPreSettingDevice();

            // Started last, so the first poll comes after the startup layout has been requested.
            tCheckEMAP.Start();
        }

        private void AdvVDPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing only hides the form, which is kept for reuse; every live view is closed.
            e.Cancel = true;
            bIsShow = false;
            // Stopped first, so no further polls are scheduled while the decoders are closed.
            tCheckEMAP.Stop();
            // Decoders are closed and released, but their panels and list entries are kept.
            foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
            {
                cvdp.DVObj.get_LiveClose(0);
                cvdp.DVObj.get_Release(0);
            }
            this.Hide();
        }
        #endregion
    }
}
