/*
 * Shows a borderless or windowed wall of live MJPEG camera tiles for one NVR and keeps them in
 * step with shared selection state. The constructor reads the launch arguments and frame-rate
 * settings and places the window. On Load, DoPlayPreSettingDevice reads the NVR's area split and
 * row ranges from MySQL, and SetLayoutByPreSetting builds nested grids. It starts one decoder per
 * camera tile and pushes encoder settings to each camera on pool threads. A 1-second timer polls
 * the remote selections table to set hover borders and to pause or resume a camera under PTZ
 * control. A 20-second timer restarts any stream that delivered no frames since the previous pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CMS.Utility;
using MjpegProcessor;
using System.IO;
using System.Reflection;
using System.Configuration;
using TalraLix;

namespace FixedMonitor
{
    public partial class FixedPlayer : Form
    {
        /// <summary>
        /// One entry per tile that got a decoder, in build order. Created in DoPlayPreSettingDevice
        /// before the layout is built, then read by the timer handlers and the decoder events to
        /// map a decoder or device id back to its tile.
        /// </summary>
        List<ChannelPlay> lstChannelPlay;
        /// <summary>
        /// Channel count that sets the encoder level in DoChangeReseltion. DoPlayPreSettingDevice
        /// sets it to the total of all areas, and GetSingleDeviceInfo and GetAreaDevice overwrite
        /// it with their own row counts.
        /// </summary>
        public Int32 iChannels_ = 0;
        /// <summary>
        /// Polls the selections every second. Created in the constructor and started in
        /// FixedPlayer_Load.
        /// </summary>
        System.Timers.Timer tCheckEMAP;
        /// <summary>
        /// Checks stream health every 20 seconds. Started only at the end of SetLayoutByPreSetting,
        /// so it never runs before lstChannelPlay is filled.
        /// </summary>
        System.Timers.Timer tCheckMjpegStatus;
        /// <summary>
        /// Shared by every query in this form, including queries made from timer and pool threads.
        /// </summary>
        DataAccessLibrary.MySQL_DataAccess da = new DataAccessLibrary.MySQL_DataAccess();

        /// <summary>
        /// Serializes DoCheckLive, because System.Timers.Timer can raise a new Elapsed on another
        /// pool thread while the previous one is still running.
        /// </summary>
        private Object syncRoot = new Object();

        /// <summary>
        /// Set to true once the form has loaded.
        /// </summary>
        public bool bIsShow = false;

        /// <summary>
        /// Shown on a tile that has no live picture, both at creation and after a stream failure.
        /// </summary>
        Image imgVloss;
        /// <summary>
        /// Shown on a tile whose device is under PTZ control, while its stream is paused.
        /// </summary>
        Image imgOperating;

        /// <summary>
        /// The Pre/Current pairs hold the previous and latest "mousehover" and "ptz" values from
        /// the selections table. "0" means none. GetCurrentSelections compares each pair to detect
        /// changes.
        /// </summary>
        String strPreHoverDeviceId = "0";
        String strPrePTZId = "0";
        String strCurrentHoverDeviceId = "0";
        String strCurrentPTZId = "0";
        String strUserId_ = "0";
        /// <summary>
        /// Frame-rate limits for encoder levels 1 to 4, sent by GetRespondMJpegStreamCGI. The
        /// constructor replaces these defaults from config and forces all of them to 2 in remote
        /// mode.
        /// </summary>
        Int32 iHighFR = 12;
        Int32 iMiddleFR = 10;
        Int32 iLowFR = 6;
        Int32 iLowestFR = 5;

        /// <summary>
        /// Index into Screen.AllScreens used for full-screen placement.
        /// </summary>
        Int32 iScreenId = 0;
        Boolean bIsRemote_ = false;
        /// <summary>
        /// Host and port of the database holding the selections table, passed to GetRemoteInfoData.
        /// </summary>
        String strSelectionIp_ = "127.0.0.1";
        String strSelectionPort_ = "3306";
        /// <summary>
        /// The configuration file of TalraLix.exe, opened for reading the HighFR, MiddleFR, LowFR
        /// and LowestFR app settings.
        /// </summary>
        public Configuration config = ConfigurationManager.OpenExeConfiguration("TalraLix.exe");

        /// <summary>
        /// SearchControl writes true through this property on every control it visits.
        /// </summary>
        PropertyInfo _PropertyInfo = null;


        /// <summary>
        /// True places the form on a whole screen; false opens a sizable, topmost window.
        /// </summary>
        Boolean bIsFull_ = true;
        Int32 iNVRid = 0;
        /// <summary>
        /// Saved window bounds as "x,y,w,h", the same format SetCurrentPosSize writes.
        /// </summary>
        String strWindowPos = "";
        String strTVWallMonitorIDs = "";


        TableLayoutPanel tlpLive;


        /// <summary>
        /// Rows of privilege_device_camera_direct keyed by DeviceId. When a device appears here,
        /// its row replaces the device row for the quality, address and credential columns read
        /// afterwards.
        /// </summary>
        DataTable dtDircetDevice = new DataTable();

        /// <summary>
        /// One table of device rows per display area, in play_path order. SetLayoutByPreSetting
        /// uses the index to pick the outer grid cell.
        /// </summary>
        List<DataTable> lstPlayAreaDevices = new List<DataTable>();
        List<TableLayoutPanel> lstSubPanel = new List<TableLayoutPanel>();

        /// <summary>
        /// Sends Config.cgi requests that set each camera's MJPEG encoder parameters.
        /// </summary>
        DataTrigger dtr = new DataTrigger();

        /// <summary>
        /// The arr elements are the screen index, NVR id and user id. Optional elements follow:
        /// remote flag, full-screen flag, window bounds and TV-wall monitor ids. With an empty
        /// array nothing is set up, so InitializeComponent and the timers are skipped.
        /// </summary>
        public FixedPlayer(String[] arr)
        {
            if (arr.Length != 0)
            {
                iScreenId = Convert.ToInt32(arr[0]);
                iNVRid = Convert.ToInt32(arr[1]);
                strUserId_ = arr[2];

                if (arr.Length > 3) 
                    bIsRemote_ = Convert.ToBoolean(arr[3]);

                if (arr.Length > 4) 
                    bIsFull_ = Convert.ToBoolean(arr[4]);

                if (arr.Length > 5) 
                    strWindowPos = arr[5];

                if (arr.Length > 6)
                {
                    strTVWallMonitorIDs = arr[6];
                }

                InitializeComponent();

                // Full-screen mode fills the chosen screen's working area and clears any stored
                // window bounds for this user.
                if (bIsFull_)
                {
                    SetWindowPosition(iScreenId);
                    ResetPosSize();
                }
                else
                {
                    this.FormBorderStyle = FormBorderStyle.Sizable;
                    this.WindowState = FormWindowState.Normal;

                    if (strWindowPos == "")
                        StartPosition = FormStartPosition.CenterScreen;
                    else
                    {
                        // Stored bounds are used only when there are no TV-wall monitor ids. For
                        // example, "100,50,800,600" places the window at (100,50) with size
                        // 800x600.
                        if (strTVWallMonitorIDs == "")
                        {
                            char[] splitchar = { ',' };
                            String[] bounds = strWindowPos.Split(splitchar);
                            StartPosition = FormStartPosition.Manual;
                            Location = new System.Drawing.Point(Convert.ToInt32(bounds[0]), Convert.ToInt32(bounds[1]));
                            Size = new Size(Convert.ToInt32(bounds[2]), Convert.ToInt32(bounds[3]));
                        }
                        else
                        {
                            OpenAsTVWall(strTVWallMonitorIDs);
                        }
                    }

                    TopMost = true;
                    // Only windowed mode saves its position on every move, through
                    // FixedPlayer_Move.
                    Move += new EventHandler(FixedPlayer_Move);
                }

                // Each key must exist in the config, or .Value throws on the missing setting.
                iHighFR = Convert.ToInt32(config.AppSettings.Settings["HighFR"].Value);
                iMiddleFR = Convert.ToInt32(config.AppSettings.Settings["MiddleFR"].Value);
                iLowFR = Convert.ToInt32(config.AppSettings.Settings["LowFR"].Value);
                iLowestFR = Convert.ToInt32(config.AppSettings.Settings["LowestFR"].Value);

                // Remote viewing caps every level at 2 fps, whatever the config says.
                if (bIsRemote_)
                {
                    iHighFR = 2;
                    iMiddleFR = 2;
                    iLowFR = 2;
                    iLowestFR = 2;
                }

                imgOperating = Properties.Resources.operating;
                imgVloss = Properties.Resources.vloss;

                // Must run before the layout is built, because SetLayoutByPreSetting and
                // DoChangeReseltion look devices up in this table.
                GetDirectDevices();

                

                tCheckEMAP = new System.Timers.Timer(1000);
                tCheckEMAP.Elapsed += new System.Timers.ElapsedEventHandler(tCheckEMAP_Elapsed);

                tCheckMjpegStatus = new System.Timers.Timer(20 * 1000);
                tCheckMjpegStatus.Elapsed += new System.Timers.ElapsedEventHandler(tCheckMjpegStatus_Elapsed);
            }
        }

        /// <summary>
        /// Fills the span returned by TVWallDisplay for the given monitor ids. The caption height
        /// is the gap between the client area's screen top and the form's Top. It is taken off the
        /// height, so the whole window, caption included, fits the returned height.
        /// </summary>
        private void OpenAsTVWall(String strMonitorIDs)
        {
            Int32 iStartX = 0;
            Int32 iStartY = 0;
            Int32 iWidth = 0;
            Int32 iHeight = 0;
            TVWallDisplay.SetWindowPositionTVWall(strMonitorIDs, out iStartX, out iStartY, out iWidth, out iHeight);

            Rectangle fullWindowSize = RectangleToScreen(ClientRectangle);
            int captionHeight = fullWindowSize.Top - Top;

            Height = iHeight - captionHeight;
            Left = iStartX;
            Top = iStartY;
            Width = iWidth;
        }

        /// <summary>
        /// Loads every direct-camera row that has a device group. DeviceId becomes the primary key,
        /// so Rows.Contains and Rows.Find can look it up.
        /// </summary>
        private void GetDirectDevices()
        {

            String strSql = String.Format("SELECT * FROM privilege_device_camera_direct AS A LEFT JOIN "+
                "privilege_device_group AS B ON A.device_group_id = B.device_group_id WHERE "+
                "A.device_group_id != '' ORDER BY A.rowid ASC");

            dtDircetDevice = da.GetInfoData(strSql).Tables[0];
            dtDircetDevice.PrimaryKey = new DataColumn[] { dtDircetDevice.Columns["DeviceId"] };

        }

        /// <summary>
        /// Doubles backslashes first and then single quotes, so a value can sit inside a quoted
        /// MySQL literal. For example, O'Brien becomes O''Brien. Null comes back as null.
        /// </summary>
        private static String EscapeSql(String strValue)
        {
            if (strValue == null)
                return null;

            return strValue.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Recurses into nested controls and sets the _PropertyInfo property to true on each one it
        /// visits. Within one container the loop stops at the first child that has no children of
        /// its own.
        /// </summary>
        private void SearchControl(Control Ctrl)
        {

            foreach (Control control in Ctrl.Controls)
            {
                System.Diagnostics.Debug.WriteLine(control.Name + " 建立DoubleBuffer");

                _PropertyInfo.SetValue(control, true, null);


                if (control.HasChildren)
                    SearchControl(control);
                
               else
                break;


            }
            
        }

        /// <summary>
        /// Fires every 20 seconds once SetLayoutByPreSetting has started the timer.
        /// </summary>
        void tCheckMjpegStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread; the pass runs on the UI thread, as the PTZ pause and
            // resume do, so it touches the buttons and decoders in turn with them.
            UIThreadWork(tlpLive, () =>
            {
                MonitorMjpegStatus();
            });
        }

    
    

        /// <summary>
        /// Throws if iScreenID is not a valid index into Screen.AllScreens.
        /// </summary>
        private void SetWindowPosition(Int32 iScreenID)
        {
            Screen screen = Screen.AllScreens[iScreenID];

            Left = screen.WorkingArea.Left;
            Top = screen.WorkingArea.Top;
            Width = screen.WorkingArea.Width;
            Height = screen.WorkingArea.Height;


        }

        /// <summary>
        /// Returns the device's joined row and sets iChannels_ to 1. If that device is channel
        /// "/ch0", it returns every other channel at the same SourceIp and SourcePort instead,
        /// ordered by device_id. In that case iChannels_ becomes their count.
        /// </summary>
        private DataTable GetSingleDeviceInfo(String strDeviceId)
        {

            String strSql = String.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id "+
                "LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id "+
                "WHERE A.device_id = '{0}'", EscapeSql(strDeviceId));

            DataTable dtTemp = da.GetInfoData(strSql).Tables[0];

            DataTable dtHaveNVRDevice = null;

            iChannels_ = 1;

            if (dtTemp.Rows.Count > 0)
            {


                if (dtTemp.Rows[0]["SourceCh"].ToString() == "/ch0")
                {


                    DataRow dr = dtTemp.Rows[0];
                    
                    

                    strSql = String.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id "+
                        "LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id "+
                        "WHERE C.SourceIp='{0}' AND C.SourcePort='{1}' AND SourceCh!='{2}' ORDER BY A.device_id", EscapeSql(dr["SourceIp"].ToString()), EscapeSql(dr["SourcePort"].ToString())
                        ,"/ch0");

                    dtHaveNVRDevice = da.GetInfoData(strSql).Tables[0];
                   
                }


            }

                // dtHaveNVRDevice is only non-null when the "/ch0" branch ran.
                if (dtHaveNVRDevice!=null)
                {
                    iChannels_ = dtHaveNVRDevice.Rows.Count;
                    dtTemp = dtHaveNVRDevice;
                }


            return dtTemp;

        }


        /// <summary>
        /// Area "0" returns the first 24 non-"/ch0" channels of NVR groups. Any other id returns
        /// that area's mapped devices, excluding "/ch0". Either way DeviceId is the key and
        /// iChannels_ becomes the row count.
        /// </summary>
        private DataTable GetAreaDevice(String strAreaId)
        {

            String strSql = "";
            if (strAreaId == "0")
            {
                strSql = String.Format("SELECT * FROM privilege_device AS A LEFT JOIN " +
                    "privilege_device_additional AS B ON A.device_id = B.device_id LEFT JOIN "+
                    "avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id "+
                    "WHERE C.SourceCh != '/ch0' AND D.is_nvr = '1' ORDER BY A.device_id LIMIT 0, 24");
            }
            else
            {

                strSql = String.Format("SELECT * FROM privilege_device_area_mapping AS A LEFT JOIN "+
                    "privilege_device AS B ON A.device_id = B.device_id LEFT JOIN privilege_device_additional AS C ON A.device_id = C.device_id LEFT JOIN "+
                    "avmediaserver AS D ON A.device_id = D.DeviceId LEFT JOIN privilege_device_group AS E ON B.device_group_id = E.device_group_id WHERE "+
                    "A.area_id = '{0}' AND  D.SourceCh != '/ch0'", EscapeSql(strAreaId));
            }


            DataTable dtTemp = da.GetInfoData(strSql).Tables[0];

            dtTemp.PrimaryKey = new DataColumn[] { dtTemp.Columns["DeviceId"] };

            iChannels_ = dtTemp.Rows.Count;

            return dtTemp;
        }

        /// <summary>
        /// Reads the first row of the remote selections table into the Current fields and compares
        /// it with the previous reading. iShowHintIndex is 1 when PTZ moved to a new non-zero id
        /// and 2 when it returned to "0". For example, PTZ readings "0", "15", "15", "0" give 0, 1,
        /// 0, 2. An empty selections table leaves Current unchanged, so no change is reported.
        /// </summary>
        private bool GetCurrentSelections(out bool bNeedChangeHover, out Int32 iShowHintIndex)
        {
            bool bCheckStatus = false;
            bNeedChangeHover = false;
            iShowHintIndex = 0;


            String strSql = String.Format("SELECT * FROM avmediaserver");
            DataTable dtTemp = da.GetInfoData(strSql).Tables[0];

            if (dtTemp.Rows.Count >= 0)
            {
                bCheckStatus = true;

                strSql = String.Format("SELECT * FROM selections");

                dtTemp = da.GetRemoteInfoData(strSql, strSelectionIp_, strSelectionPort_).Tables[0];

                if (dtTemp.Rows.Count > 0)
                {
                    DataRow dr = dtTemp.Rows[0];

                    strCurrentHoverDeviceId = dr["mousehover"].ToString();
                    strCurrentPTZId = dr["ptz"].ToString();
                }

                if (strCurrentPTZId != "0")
                {
                    if (strPrePTZId != strCurrentPTZId)
                        iShowHintIndex = 1;
                }
                else
                {
                    if (strPrePTZId != "0")
                        iShowHintIndex = 2;
                }

                if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                    bNeedChangeHover = true;

                // Storing the readings here makes each change fire only once, on the tick it is
                // first seen.
                strPreHoverDeviceId = strCurrentHoverDeviceId;
                strPrePTZId = strCurrentPTZId;

            }

            return bCheckStatus;
        }

        void tCheckEMAP_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (syncRoot)
            {
                DoCheckLive();
            }
        }

        /// <summary>
        /// Applies one poll. The hover border is updated first, then either the PTZ channel is
        /// paused or all paused channels resume.
        /// </summary>
        private void DoCheckLive()
        {
            bool bNeedChangeHover;
            Int32 iShowHintIndex;

            bool bCheckStatus = GetCurrentSelections(out bNeedChangeHover, out iShowHintIndex);


            if (bCheckStatus)
            {

                if (bNeedChangeHover)
                    DoChangeChannelBorder(strCurrentHoverDeviceId);

                if (iShowHintIndex == 1)
                    DoChangeToHint();
                else if (iShowHintIndex == 2)
                    DoContinuePlaying();
            }

        }

        /// <summary>
        /// Pauses only the tile whose device id equals the current PTZ id. Detaching the handlers
        /// stops late frames from overwriting the operating image. If PTZ moves straight from one
        /// device to another, the first stays paused until PTZ returns to "0".
        /// </summary>
        private void DoChangeToHint()
        {
            UIThreadWork(tlpLive, () =>
            {

                for (int i = 0; i < lstChannelPlay.Count; i++)
                {
                    ChannelPlay cp = lstChannelPlay[i];

                    if (cp.strDeviceId == strCurrentPTZId)
                    {
                        cp.bIsPause = true;
                        cp.mDecoder.StopStream();
                        cp.mDecoder.FrameReady -= new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                        cp.mDecoder.Error -= new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                        // This keeps iReceiveFrame non-zero. MonitorMjpegStatus also skips paused
                        // tiles.
                        cp.iReceiveFrame++;
                        cp.btnMJPEG.BackgroundImage = imgOperating;
                        cp.btnMJPEG.ForeColor = Color.White;
                        cp.btnMJPEG.Font = new System.Drawing.Font("PMingLiU", 10.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
                        cp.btnMJPEG.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
                        cp.btnMJPEG.Text = "This device is being controlled.";


                    }

                }


            });
        }

        /// <summary>
        /// Resumes every paused tile. It re-attaches both handlers and restarts parsing with the
        /// stored path and credentials, then restores the smaller font and the device name.
        /// </summary>
        private void DoContinuePlaying()
        {
            UIThreadWork(tlpLive, () =>
            {

                for (int i = 0; i < lstChannelPlay.Count; i++)
                {
                    ChannelPlay cp = lstChannelPlay[i];

                    if (cp.bIsPause)
                    {
                        cp.mDecoder.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                        cp.mDecoder.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                        cp.mDecoder.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);
                        cp.btnMJPEG.Font = new System.Drawing.Font("PMingLiU", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
                        cp.btnMJPEG.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                        cp.btnMJPEG.Text = cp.strDeviceName;
                        cp.bIsPause = false;
                    }

                }


            });
        }

        /// <summary>
        /// Highlights the tile matching the hovered device with a 3-pixel red border and gives all
        /// other tiles a 1-pixel white one. A hover id of "0" matches no tile.
        /// </summary>
        private void DoChangeChannelBorder(String strCurrentHover)
        {
            UIThreadWork(tlpLive, () =>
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


        /// <summary>
        /// play_path is a comma list of per-area camera counts taken in order from
        /// nvr_camera_mapping. For example, "4,4,4,4" reads rows 0-3, 4-7, 8-11 and 12-15 as four
        /// areas and sets iChannels_ to 16. A non-numeric entry makes Convert.ToInt32 throw.
        /// </summary>
        private void DoPlayPreSettingDevice()
        {
            String strSql = String.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'", iNVRid.ToString());
            DataTable dtTemp = da.GetInfoData(strSql).Tables[0];

            if (dtTemp.Rows.Count > 0)
            {
                DataRow dr = dtTemp.Rows[0];
                String[] cChoseCombination = dr["play_path"].ToString().Split(',');
                Int32 iStart = 0;
                for (int i = 0; i < cChoseCombination.Length; i++)
                {
                    Int32 iChanel = Convert.ToInt32(cChoseCombination[i]);
                    strSql = String.Format("SELECT * FROM nvr_camera_mapping AS A LEFT JOIN privilege_device AS B ON A.device_id = B.device_id LEFT JOIN privilege_device_group AS C ON " +
                        "B.device_group_id = C.device_group_id LEFT JOIN avmediaserver AS D ON A.device_id = D.DeviceId WHERE A.nvr_id='{0}' ORDER BY A.rowid ASC LIMIT {1}, {2}",
                        iNVRid.ToString(), iStart, iChanel);

                    DataTable dtDevice = da.GetInfoData(strSql).Tables[0];
                    iStart += iChanel;

                    lstPlayAreaDevices.Add(dtDevice);
                }

                iChannels_ = iStart;

            }

            // Created before the layout work, because building the layout adds a ChannelPlay per
            // camera.
            lstChannelPlay = new List<ChannelPlay>();

            UIThreadWork(this, () =>
            {
                SetLayoutByPreSetting();
            });

        }

        /// <summary>
        /// Off the control's thread, the code is queued with BeginInvoke and this returns before it
        /// runs. On the UI thread it runs at once.
        /// </summary>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code.Invoke();
        }

        /// <summary>
        /// Replaces tlpLive with an outer grid and a sub-grid per area. The outer grid is 3x2 for
        /// six areas and 2x2 for four; any other area count gives a single cell that shows only the
        /// first area. Every cell gets a button, and each camera row with a device and group also
        /// gets a running decoder in lstChannelPlay. The health timer starts last.
        /// </summary>
        private void SetLayoutByPreSetting()
        {
            this.SuspendLayout();
            this.Controls.Remove(tlpLive);

            tlpLive = new TableLayoutPanel();
            tlpLive.BackColor = Color.Black;
            tlpLive.Dock = DockStyle.Fill;
            tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            tlpLive.Margin = new System.Windows.Forms.Padding(0);

            Int32 iColumn = 1;
            Int32 iRow = 1;

            if (lstPlayAreaDevices.Count == 6)
            {
                iColumn = 3;
                iRow = 2;
            }
            else if (lstPlayAreaDevices.Count == 4)
            {
                iColumn = 2;
                iRow = 2;
            }

            tlpLive.ColumnCount = iColumn;
            for (int jc = 0; jc < iColumn; jc++)
                tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iColumn));

            tlpLive.RowCount = iRow;
            for (int jr = 0; jr < iRow; jr++)
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iRow));

            Int32 iArea = 0;
            for (int jr = 0; jr < iRow; jr++)
            {
                for (int jc = 0; jc < iColumn; jc++)
                {
                    TableLayoutPanel subTLP = new TableLayoutPanel();
                    subTLP.BackColor = Color.Black;
                    subTLP.Dock = DockStyle.Fill;
                    subTLP.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
                    subTLP.Margin = new System.Windows.Forms.Padding(0);

                    Int32 iColumn2 = 1;
                    Int32 iRow2 = 1;

                    // Cells are filled row by row, so area iArea lands at column jc, row jr.
                    DataTable dtArea = lstPlayAreaDevices[iArea];
                    Int32 iDeviceCount2 = dtArea.Rows.Count;

                    // Pushes encoder settings for this area's cameras on a pool thread while the
                    // tiles are being built.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
                    {
                        DataTable dc = (DataTable)state;
                        DoChangeReseltion(dc);
                    }), dtArea);

                    // The sub-grid is the smallest listed shape that holds the area's devices. For
                    // example, 10 devices give 4x3, and 5 or 6 give 3x2. Zero or more than 16
                    // devices keep the 1x1 default.
                    if (iDeviceCount2 > 12 && iDeviceCount2 <= 16)
                    {
                        iColumn2 = 4;
                        iRow2 = 4;
                    }
                    else if (iDeviceCount2 > 9 && iDeviceCount2 <= 12)
                    {
                        iColumn2 = 4;
                        iRow2 = 3;
                    }
                    else if (iDeviceCount2 > 6 && iDeviceCount2 <= 9)
                    {
                        iColumn2 = 3;
                        iRow2 = 3;
                    }
                    else if (iDeviceCount2 > 4 && iDeviceCount2 <= 6)
                    {
                        iColumn2 = 3;
                        iRow2 = 2;
                    }
                    else if (iDeviceCount2 > 1 && iDeviceCount2 <= 4)
                    {
                        iColumn2 = 2;
                        iRow2 = 2;
                    }
                    else if (iDeviceCount2 == 1)
                    {
                        iColumn2 = 1;
                        iRow2 = 1;
                    }

                    subTLP.ColumnCount = iColumn2;
                    for (int c = 0; c < iColumn2; c++)
                        subTLP.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iColumn2));

                    subTLP.RowCount = iRow2;
                    for (int r = 0; r < iRow2; r++)
                        subTLP.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iRow2));

                    tlpLive.Controls.Add(subTLP, jc, jr);

                    Int32 iDevice = 0;
                    for (int r = 0; r < subTLP.RowCount; r++)
                    {
                        for (int c = 0; c < subTLP.ColumnCount; c++)
                        {
                            // A cell beyond the area's rows throws on Rows[iDevice] and is caught,
                            // so no button is added there. With 10 devices in a 4x3 grid, the last
                            // two cells stay empty.
                            try
                            {
                                DataRow dr = dtArea.Rows[iDevice];

                                Button btnCamera = new Button();
                                btnCamera.Dock = DockStyle.Fill;
                                btnCamera.FlatStyle = FlatStyle.Flat;
                                btnCamera.Margin = new System.Windows.Forms.Padding(0);
                                // The button is named by DeviceId, and camera rows with device_id
                                // "0" or no group still get a blank lost-video button.
                                btnCamera.Name = dr["DeviceId"].ToString();
                                btnCamera.Text = "";
                                btnCamera.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                                btnCamera.ForeColor = Color.White;
                                btnCamera.BackgroundImage = imgVloss;
                                btnCamera.BackgroundImageLayout = ImageLayout.Stretch;
                                subTLP.Controls.Add(btnCamera, c, r);

                                if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                                {
                                    Int32 iPort = Convert.ToInt32(dr["SourcePort"].ToString());

                                    // An NVR channel's stream port is the base port plus the
                                    // number in ScaledSourceCh. For example, port 80 with "/ch3"
                                    // gives 83.
                                    if (dr["is_NVR"].ToString() == "1")
                                    {
                                        Int32 iPortNumber = Convert.ToInt32(dr["ScaledSourceCh"].ToString().Replace("/ch", ""));
                                        iPort = iPort + iPortNumber;
                                    }

                                    btnCamera.Text = dr["device_name"].ToString();

                                    ChannelPlay cp = new ChannelPlay();
                                    cp.btnMJPEG = btnCamera;
                                    cp.iTableX = c;
                                    cp.iTableY = r;
                                    cp.strUserId = dr["SourceUserId"].ToString();
                                    cp.strUserPw = dr["SourceUserPw"].ToString();
                                    cp.strDeviceId = dr["DeviceId"].ToString();
                                    cp.strDeviceName = dr["device_name"].ToString();

                                    if (dr["device_args"] != DBNull.Value)
                                        cp.strStreamSource = dr["device_args"].ToString();

                                    // From here dr may be the direct-camera row, so quality and
                                    // SourceIp come from it. The port was already taken from the
                                    // original row.
                                    if (dtDircetDevice.Rows.Contains(dr["device_id"]))
                                        dr = dtDircetDevice.Rows.Find(dr["device_id"]);

                                    cp.strBestResolution = dr["best_quality"].ToString();
                                    cp.strMiddleResolution = dr["high_quality"].ToString();
                                    cp.strLowResolution = dr["middle_quality"].ToString();

                                    cp.isChangeToOffline = true;
                                    cp.iCheckFrame = 0;
                                    cp.iReceiveFrame = 0;

                                    cp.strStreamUrl = String.Format("{0}:{1}", dr["SourceIp"].ToString(), iPort.ToString());
                                    // The per-area row count picks the resolution, not the total
                                    // iChannels_.
                                    cp.uMJpegPath = GetDeviceMjpegPath(cp, dtArea.Rows.Count);

                                    MjpegDecoder mjpeg = new MjpegDecoder();
                                    mjpeg.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                                    mjpeg.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                                    // The decoder starts before it is stored in cp.mDecoder.
                                    // mjpeg_FrameReady and mjpeg_Error find the tile by comparing
                                    // against that field.
                                    mjpeg.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);
                                    System.Diagnostics.Debug.WriteLine("Play Path -> " + cp.uMJpegPath);
                                    cp.mDecoder = mjpeg;

                                    lstChannelPlay.Add(cp);
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine(ex.Message);
                                System.Diagnostics.Debug.WriteLine(ex.Source);
                                System.Diagnostics.Debug.WriteLine(ex.StackTrace);
                            }

                            iDevice += 1;
                        }
                    }

                    iArea++;
                }
            }

            this.Controls.Add(tlpLive);
            this.ResumeLayout(true);

            tCheckMjpegStatus.Start();
        }

        /// <summary>
        /// The resolution follows this area's device count: 1 uses best_quality, 2-6 uses
        /// high_quality and more than 6 uses middle_quality. It is added to the URL only when
        /// device_args is "ResolutionIndependent". An empty or any other value keeps the plain
        /// MJPEG path.
        /// </summary>
        private Uri GetDeviceMjpegPath(ChannelPlay cp,Int32 iChannels)
        {
            Uri uMJpegPath = new Uri(String.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG", cp.strStreamUrl));

            String strResolution = cp.strBestResolution;

            if (iChannels > 1 && iChannels <= 6)
                strResolution = cp.strMiddleResolution;
            else if (iChannels > 6)
                strResolution = cp.strLowResolution;

            if (cp.strStreamSource == "")
                uMJpegPath = new Uri(String.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG", cp.strStreamUrl));
            else if (cp.strStreamSource == "ResolutionIndependent")
                uMJpegPath = new Uri(String.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG&resolution={1}", cp.strStreamUrl,
                    strResolution));

            return uMJpegPath;
        }

        /// <summary>
        /// The level comes from the total iChannels_: 1 gives level 1, 2-6 gives 2 and 7-24 gives
        /// 3, while 0 or more than 24 gives 4. Each eligible camera then receives a "set" request
        /// on Config.cgi. A failure on one row is logged and the rest still run.
        /// </summary>
        private void DoChangeReseltion(DataTable dt)
        {
            Int32 iResolution = 0;

            if (iChannels_ == 1)
                iResolution = 1;
            else if (iChannels_ > 1 && iChannels_ <= 6)
                iResolution = 2;
            else if (iChannels_ > 6 && iChannels_ <= 24)
                iResolution = 3;
            else
                iResolution = 4;


            for (int i = 0; i < dt.Rows.Count; i++)
            {
                try
                {
                    DataRow drTemp = dt.Rows[i];
                    if (drTemp["device_id"].ToString() != "0" && drTemp["device_group_id"].ToString() != "")
                    {

                        Int32 iPort = Convert.ToInt32(drTemp["SourcePort"].ToString());

                        if (drTemp["is_NVR"].ToString() == "1")
                        {
                            Int32 iPortNumber = Convert.ToInt32(drTemp["ScaledSourceCh"].ToString().Replace("/ch", ""));
                            iPort = iPort + iPortNumber;
                        }

                        String strStreamSource = "";

                        if (drTemp["device_args"] != DBNull.Value)
                            strStreamSource = drTemp["device_args"].ToString();

                        // The device's direct-camera row, if present, supplies the address,
                        // credentials and quality columns, but the port stays as computed above.
                        if (dtDircetDevice.Rows.Contains(drTemp["deviceid"]))
                            drTemp = dtDircetDevice.Rows.Find(drTemp["deviceid"]);

                        dtr.GetResultFromConfigCGI(drTemp["SourceIp"].ToString(), iPort.ToString(), drTemp["SourceUserId"].ToString(),
                            drTemp["SourceUserPw"].ToString(), "cgi-bin/user/Config.cgi", "set", GetRespondMJpegStreamCGI(drTemp, iResolution, strStreamSource));


                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }

            }


        }


        /// <summary>
        /// Builds the Config.cgi parameter string for a level. Levels 1-4 use 1280x720, 720x480,
        /// 352x240 and 352x240 on Profile4, with the High, Middle, Low and Lowest frame rates. For
        /// "ResolutionIndependent" devices, the string instead sets the frame rate on the JPEG
        /// stream named by best_quality, high_quality, middle_quality or remote_quality. In remote
        /// mode every level sends 2 fps.
        /// </summary>
        private String GetRespondMJpegStreamCGI(DataRow dr, Int32 iLevel, String strStreamSource)
        {
            String strResult = "";


            if (iLevel == 1)
            {
                strResult = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration." +
                    "Resolution.Width=1280&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=720&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iHighFR.ToString());
                if (strStreamSource == "ResolutionIndependent")
                    strResult = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["best_quality"].ToString(), iHighFR.ToString());
            }
            else if (iLevel == 2)
            {
                strResult = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration." +
                    "Resolution.Width=720&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=480&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iMiddleFR.ToString());
                if (strStreamSource == "ResolutionIndependent")
                    strResult = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["high_quality"].ToString(), iMiddleFR.ToString());


            }
            else if (iLevel == 3)
            {
                strResult = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration." +
                  "Resolution.Width=352&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=240&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iLowFR.ToString());
                if (strStreamSource == "ResolutionIndependent")
                    strResult = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["middle_quality"].ToString(), iLowFR.ToString());


            }
            else
            {
                strResult = String.Format("Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration." +
                  "Resolution.Width=352&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=240&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit={0}", iLowestFR.ToString());
                if (strStreamSource == "ResolutionIndependent")
                    strResult = String.Format("Video.I0.Jpeg.{0}.Framerate={1}", dr["remote_quality"].ToString(), iLowestFR.ToString());

            }

            System.Diagnostics.Debug.WriteLine("Resolution -> " + strResult);

            return strResult;
        }


        /// <summary>
        /// Gives the row and column stored in the channel's iTableY and iTableX all of tlpLive's
        /// percent space and sets every other row and column to 0. The device id must be in
        /// lstChannelPlay, or cpTemp is null and the loops throw.
        /// </summary>
        private void ScaleAssignedChannel(String strDevieId)
        {
            ChannelPlay cpTemp = lstChannelPlay.Find(cp => cp.strDeviceId == strDevieId);

            for (int y = 0; y < tlpLive.RowCount; y++)
            {
                if (y == cpTemp.iTableY)
                    tlpLive.RowStyles[y].Height = 100;
                else
                    tlpLive.RowStyles[y].Height = 0;
            }

            for (int x = 0; x < tlpLive.ColumnCount; x++)
            {
                if (x == cpTemp.iTableX)
                    tlpLive.ColumnStyles[x].Width = 100;
                else
                    tlpLive.ColumnStyles[x].Width = 0;
            }

        }

        /// <summary>
        /// Marks the tile offline and shows the lost-video image only on its first failure since
        /// the last frame. It then stops the stream and zeroes both counters. The next health pass
        /// sees 0 == 0 and restarts the stream.
        /// </summary>
        void mjpeg_Error(object sender, MjpegProcessor.ErrorEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine(e.Message);
            System.Diagnostics.Debug.WriteLine(e.ErrorCode.ToString());

            // Find returns null if the sender was never stored, and the cp.mDecoder access inside
            // the try then lands in the catch.
            ChannelPlay cp = lstChannelPlay.Find(c => c.mDecoder == (MjpegDecoder)sender);

            try
            {
                if (cp.mDecoder != null)
                {
                    if (!cp.isChangeToOffline)
                    {
                        cp.btnMJPEG.BackgroundImage = imgVloss;
                        cp.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                        cp.isChangeToOffline = true;
                    }

                    cp.mDecoder.StopStream();
                    cp.iCheckFrame = 0;
                    cp.iReceiveFrame = 0;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                System.Diagnostics.Debug.WriteLine(ex.Source);
            }
        }

        /// <summary>
        /// For each unpaused tile, a receive count still equal to iCheckFrame, which is 0, means no
        /// frame since the last pass. The tile is marked offline and its stream is restarted.
        /// Otherwise the count is reset to 0 for the next 20-second window. For example, 240 frames
        /// reset to 0, and a later 0 triggers a restart.
        /// </summary>
        private void MonitorMjpegStatus()
        {
            for (int i = 0; i < lstChannelPlay.Count; i++)
            {
                ChannelPlay cp = lstChannelPlay[i];
                if (cp.iReceiveFrame == cp.iCheckFrame && !cp.bIsPause)
                {
                    if (cp.mDecoder != null)
                    {
                        try
                        {
                            if (!cp.isChangeToOffline)
                            {
                                cp.btnMJPEG.BackgroundImage = imgVloss;
                                cp.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                                cp.isChangeToOffline = true;
                            }

                            cp.mDecoder.StopStream();
                            cp.mDecoder.ParseStream(cp.uMJpegPath, cp.strUserId, cp.strUserPw);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                            System.Diagnostics.Debug.WriteLine(ex.Source);
                            System.Diagnostics.Debug.WriteLine(ex.StackTrace);
                        }

                    }
                }
                else
                    cp.iReceiveFrame = 0;
            }
        }


        /// <summary>
        /// Counts the frame for the health check and draws it stretched on the tile. Clearing
        /// isChangeToOffline lets the next failure show the lost-video image again.
        /// </summary>
        void mjpeg_FrameReady(object sender, FrameReadyEventArgs e)
        {
            ChannelPlay cp = lstChannelPlay.Find(c => c.mDecoder == (MjpegDecoder)sender);

            if (cp != null)
            {
                cp.iReceiveFrame += 1;
                cp.btnMJPEG.BackgroundImage = e.Bitmap;
                cp.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;

                if (cp.isChangeToOffline)
                    cp.isChangeToOffline = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread, so DoPlayPreSettingDevice's UIThreadWork builds the layout inline
        /// before the one-second poll starts.
        /// </summary>
        private void FixedPlayer_Load(object sender, EventArgs e)
        {
            bIsShow = true;

            DoPlayPreSettingDevice();
            tCheckEMAP.Start();
        }

        private void FixedPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void FixedPlayer_DragDrop(object sender, DragEventArgs e)
        {
            if (strTVWallMonitorIDs == "")
            {
                SetCurrentPosSize();
            }
        }

        /// <summary>
        /// Saves the window as "x,y,w,h" in layout_pos for this user, the format the constructor
        /// parses from its sixth argument. For example, "100,50,800,600".
        /// </summary>
        private void SetCurrentPosSize()
        {
            String strSize = String.Format("{0},{1},{2},{3}", Location.X.ToString(), Location.Y.ToString(), Size.Width, Size.Height);

            String strSql = String.Format("UPDATE privilege_controller_user SET layout_pos='{0}' WHERE user_controller_id = '{1}'", EscapeSql(strSize),
                EscapeSql(strUserId_));

            da.UpdateInfoData(strSql);

        }

        /// <summary>
        /// Clears the user's stored layout_pos, so the next windowed launch has no saved bounds to
        /// restore.
        /// </summary>
        private void ResetPosSize()
        {
            String strSql = String.Format("UPDATE privilege_controller_user SET layout_pos='{0}' WHERE user_controller_id = '{1}'", "",
                    EscapeSql(strUserId_));

            da.UpdateInfoData(strSql);
        }

        /// <summary>
        /// TV-wall windows keep the monitor span and never save their position.
        /// </summary>
        private void FixedPlayer_Move(object sender, EventArgs e)
        {
            if (strTVWallMonitorIDs == "")
            {
                SetCurrentPosSize();
            }
        }

       



    }
}
