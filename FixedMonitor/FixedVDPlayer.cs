using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AxVideoDecoderLib;
using DataAccessLibrary;
using CMS.Utility;
using TalraLix;

namespace FixedMonitor
{
    /// <summary>
    /// Decoder-based twin of FixedPlayer: the same arguments, config, layout queries, two-level
    /// grid, selections polling, placement and layout_pos saving, with each camera cell shown by
    /// a video decoder object opened as the sequence page opens its tiles.
    /// </summary>
    public partial class FixedVDPlayer : Form
    {
        /// <summary>
        /// One entry per cell with a decoder. Decoders are matched back by their Name, which
        /// holds the DeviceId.
        /// </summary>
        List<ChannelVDPlay> lstVDChannelPlay = new List<ChannelVDPlay>();
        public Int32 iChannels_ = 0;
        System.Timers.Timer tCheckEMAP;
        MySQL_DataAccess da = new MySQL_DataAccess();

        private Object syncRoot = new Object();

        public bool bIsShow = false;

        Image imgVloss;
        Image imgOperating;

        String strPreHoverDeviceId = "0";
        String strPrePTZId = "0";
        String strCurrentHoverDeviceId = "0";
        String strCurrentPTZId = "0";
        String strUserId_ = "0";
        String ConnectionType_ = "MULTICAST";

        Int32 iScreenId = 0;
        Boolean bIsRemote_ = false;
        String strSelectionIp_ = "127.0.0.1";
        String strSelectionPort_ = "3306";
        public Configuration config = ConfigurationManager.OpenExeConfiguration("TalraLix.exe");

        Boolean bIsFull_ = true;
        Int32 iNVRid = 0;
        String strWindowPos = "";
        String strTVWallMonitorIDs = "";

        DataTable dtDircetDevice = new DataTable();

        List<DataTable> lstPlayAreaDevices = new List<DataTable>();

        /// <summary>
        /// Opens the decoders with the connection type, the direct cameras and the OSD of the user.
        /// </summary>
        private VDLiveOpener vdOpener;

        public FixedVDPlayer(String[] arr)
        {
            // Same arguments as FixedPlayer: [0] screen, [1] NVR id, [2] user id are required,
            // [3] remote, [4] full-screen, [5] window position "x,y,w,h" and [6] TV-wall monitor
            // ids are optional. An empty array gives a bare form.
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
                    strTVWallMonitorIDs = arr[6];

                InitializeComponent();

                if (bIsFull_)
                {
                    SetWindowPosition(iScreenId);
                    // A full-screen start clears this user's stored position.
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
                        // A TV-wall monitor list takes precedence over the saved position.
                        if (strTVWallMonitorIDs == "")
                        {
                            String[] bounds = strWindowPos.Split(',');
                            StartPosition = FormStartPosition.Manual;
                            Location = new Point(Convert.ToInt32(bounds[0]), Convert.ToInt32(bounds[1]));
                            Size = new Size(Convert.ToInt32(bounds[2]), Convert.ToInt32(bounds[3]));
                        }
                        else
                        {
                            OpenAsTVWall(strTVWallMonitorIDs);
                        }
                    }

                    // Only windowed mode stays on top and saves its position on every move.
                    TopMost = true;
                    Move += new EventHandler(FixedVDPlayer_Move);
                }

                // The key must exist in the opened configuration, or .Value throws.
                ConnectionType_ = config.AppSettings.Settings["ConnectionType"].Value;

                imgOperating = Properties.Resources.operating;
                imgVloss = Properties.Resources.vloss;

                GetDirectDevices();
                vdOpener = new VDLiveOpener(ConnectionType_, dtDircetDevice, "[FIXEDMONITOR]");
                vdOpener.GetOsdSetting(da, strUserId_);

                // Created stopped; Load starts the 1 s poll once the layout is built.
                tCheckEMAP = new System.Timers.Timer(1000);
                tCheckEMAP.Elapsed += new System.Timers.ElapsedEventHandler(tCheckEMAP_Elapsed);
            }
        }

        #region Window position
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

        private void SetWindowPosition(Int32 iScreenID)
        {
            Screen screen = Screen.AllScreens[iScreenID];

            Left = screen.WorkingArea.Left;
            Top = screen.WorkingArea.Top;
            Width = screen.WorkingArea.Width;
            Height = screen.WorkingArea.Height;
        }

        /// <summary>
        /// Written as "x,y,width,height", the format the constructor parses from arr[5].
        /// </summary>
        private void SetCurrentPosSize()
        {
            String strSize = String.Format("{0},{1},{2},{3}", Location.X.ToString(), Location.Y.ToString(), Size.Width, Size.Height);
            da.GetInfoData("UPDATE privilege_controller_user SET layout_pos=@p0 WHERE user_controller_id = @p1", strSize, strUserId_);
        }

        private void ResetPosSize()
        {
            da.GetInfoData("UPDATE privilege_controller_user SET layout_pos=@p0 WHERE user_controller_id = @p1", "", strUserId_);
        }

        private void FixedVDPlayer_Move(object sender, EventArgs e)
        {
            // TV-wall windows are placed from the monitor list, so their position is not stored.
            if (strTVWallMonitorIDs == "")
                SetCurrentPosSize();
        }
        #endregion

        #region Data Query
        private void GetDirectDevices()
        {
            dtDircetDevice = da.GetInfoData("SELECT * FROM privilege_device_camera_direct AS A LEFT JOIN " +
                "privilege_device_group AS B ON A.device_group_id = B.device_group_id WHERE " +
                "A.device_group_id != '' ORDER BY A.rowid ASC").Tables[0];
            // Keyed by DeviceId so Rows.Contains and Rows.Find can look up a camera by its id.
            dtDircetDevice.PrimaryKey = new DataColumn[] { dtDircetDevice.Columns["DeviceId"] };
        }

        private bool GetCurrentSelections(out bool bNeedChangeHover, out Int32 iShowHintIndex)
        {
            bNeedChangeHover = false;
            iShowHintIndex = 0;

            // selections is read from the selection database, only its first row. With no row
            // the current ids keep their last values.
            DataTable dtTemp = da.GetRemoteInfoData("SELECT * FROM selections", strSelectionIp_, strSelectionPort_).Tables[0];
            if (dtTemp.Rows.Count > 0)
            {
                DataRow dr = dtTemp.Rows[0];

                strCurrentHoverDeviceId = dr["mousehover"].ToString();
                strCurrentPTZId = dr["ptz"].ToString();
            }

            // 1: a new PTZ id pauses that camera; 2: PTZ back to "0" resumes paused cells.
            if (strCurrentPTZId != "0")
            {
                if (strPrePTZId != strCurrentPTZId)
                    iShowHintIndex = 1;
            }
            else if (strPrePTZId != "0")
                iShowHintIndex = 2;

            if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                bNeedChangeHover = true;

            strPreHoverDeviceId = strCurrentHoverDeviceId;
            strPrePTZId = strCurrentPTZId;

            return true;
        }
        #endregion

        #region Selections
        void tCheckEMAP_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on pool threads and can overlap; the lock keeps the previous/current
            // id comparison from running twice at once.
            lock (syncRoot)
            {
                try
                {
                    DoCheckLive();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void DoCheckLive()
        {
            bool bNeedChangeHover;
            Int32 iShowHintIndex;

            if (GetCurrentSelections(out bNeedChangeHover, out iShowHintIndex))
            {
                if (bNeedChangeHover)
                    DoChangeChannelBorder(strCurrentHoverDeviceId);

                if (iShowHintIndex == 1)
                    DoChangeToHint();
                else if (iShowHintIndex == 2)
                    DoContinuePlaying();
            }
        }

        private void DoChangeChannelBorder(String strCurrentHover)
        {
            UIThreadWork(this, () =>
            {
                // The panel shows as a red frame round its docked decoder through its padding.
                foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
                {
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
        /// The PTZ camera's live view is closed and its panel shows "operating".
        /// </summary>
        private void DoChangeToHint()
        {
            UIThreadWork(this, () =>
            {
                foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
                {
                    if (cvdp.strDeviceId == strCurrentPTZId && !cvdp.bIsPause)
                    {
                        cvdp.bIsPause = true;
                        cvdp.DVObj.get_LiveClose(0);
                        cvdp.DVObj.Visible = false;
                        cvdp.pVD.BackgroundImage = imgOperating;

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
        /// Every paused cell is opened again.
        /// </summary>
        private void DoContinuePlaying()
        {
            UIThreadWork(this, () =>
            {
                foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
                {
                    if (cvdp.bIsPause)
                    {
                        cvdp.pVD.Controls.RemoveByKey("lblHint");
                        cvdp.pVD.BackgroundImage = imgVloss;
                        cvdp.DVObj.Visible = true;
                        cvdp.bIsPause = false;
                        cvdp.bNeedPlay = true;
                        DoPlayTargetVD(cvdp);
                    }
                }
            });
        }
        #endregion

        #region Layout
        private void DoPlayPreSettingDevice()
        {
            DataTable dtTemp = da.GetInfoData("SELECT * FROM nvr_setting WHERE nvr_id=@p0", iNVRid.ToString()).Tables[0];

            // play_path lists, in order, how many cameras each area takes from
            // nvr_camera_mapping by rowid: "4,4,1,1" gives areas of rows 0-3, 4-7, 8 and 9.
            if (dtTemp.Rows.Count > 0)
            {
                String[] cChoseCombination = dtTemp.Rows[0]["play_path"].ToString().Split(',');
                Int32 iStart = 0;
                for (int i = 0; i < cChoseCombination.Length; i++)
                {
                    Int32 iChanel = Convert.ToInt32(cChoseCombination[i]);
                    DataTable dtDevice = da.GetInfoData("SELECT * FROM nvr_camera_mapping AS A LEFT JOIN privilege_device AS B ON A.device_id = B.device_id LEFT JOIN privilege_device_group AS C ON " +
                        "B.device_group_id = C.device_group_id LEFT JOIN avmediaserver AS D ON A.device_id = D.DeviceId WHERE A.nvr_id=@p0 ORDER BY A.rowid ASC LIMIT @p1, @p2",
                        iNVRid.ToString(), iStart, iChanel).Tables[0];
                    iStart += iChanel;

                    lstPlayAreaDevices.Add(dtDevice);
                }

                iChannels_ = iStart;
            }

            UIThreadWork(this, () =>
            {
                SetLayoutByPreSetting();
            });
        }

        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code.Invoke();
        }

        /// <summary>
        /// Six areas give a 3x2 outer grid, four give 2x2, any other count 1x1 with only the first
        /// area. Each area gets its own grid of up to 4x4, one cell per camera.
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

                    DataTable dtArea = lstPlayAreaDevices[iArea];
                    Int32 iDeviceCount2 = dtArea.Rows.Count;

                    // 1 gives 1x1, 2-4 2x2, 5-6 3x2, 7-9 3x3, 10-12 4x3 and 13-16 4x4; zero or more
                    // than 16 keeps 1x1.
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
                            // Cells past the area's last row stay empty black cells.
                            if (iDevice < iDeviceCount2)
                                AddVDChannel(subTLP, dtArea.Rows[iDevice], jc, jr, c, r);

                            iDevice += 1;
                        }
                    }

                    iArea++;
                }
            }

            this.Controls.Add(tlpLive);
            this.ResumeLayout(true);
        }

        /// <summary>
        /// One cell: a panel showing vloss. A row with device_id "0" or no device group keeps the
        /// panel alone; any other gets a decoder on it, opened at once.
        /// </summary>
        private void AddVDChannel(TableLayoutPanel subTLP, DataRow dr, int iRootX, int iRootY, int x, int y)
        {
            try
            {
                Panel pVD = new Panel();
                pVD.Dock = DockStyle.Fill;
                pVD.Margin = new Padding(0);
                pVD.BackColor = Color.Black;
                pVD.Name = dr["DeviceId"].ToString();
                pVD.BackgroundImage = imgVloss;
                pVD.BackgroundImageLayout = ImageLayout.Stretch;
                subTLP.Controls.Add(pVD, x, y);

                if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                {
                    AxVideoDecoderObj axVD = new AxVideoDecoderObj();
                    ((System.ComponentModel.ISupportInitialize)(axVD)).BeginInit();
                    axVD.Margin = new Padding(0);
                    axVD.Dock = DockStyle.Fill;
                    axVD.Name = dr["DeviceId"].ToString();
                    pVD.Controls.Add(axVD);
                    ((System.ComponentModel.ISupportInitialize)(axVD)).EndInit();
                    axVD.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobj_OnLiveInfo);

                    ChannelVDPlay cvdp = new ChannelVDPlay();
                    cvdp.pVD = pVD;
                    cvdp.DVObj = axVD;
                    cvdp.tlpSub = subTLP;
                    cvdp.drOriginChInfo = dr;
                    cvdp.strDeviceBackupId = "0";
                    cvdp.iRootTableX = iRootX;
                    cvdp.iRootTableY = iRootY;
                    cvdp.iTableX = x;
                    cvdp.iTableY = y;
                    cvdp.iChannel = VDLiveOpener.GetDevicChNum(dr);
                    cvdp.strDeviceId = dr["DeviceId"].ToString();
                    cvdp.strDeviceName = dr["device_name"].ToString();
                    if (dr["device_args"] != DBNull.Value)
                        cvdp.strStreamSource = dr["device_args"].ToString();
                    cvdp.bNeedPlay = true;
                    cvdp.bIsPlayBackup = false;
                    cvdp.bCoverNeedShowLive = vdOpener.CheckifNeedCover(dr);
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
        #endregion

        #region Decoder
        /// <summary>
        /// Opens the cell's live view when it is marked as needing play.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp)
        {
            if (!cvdp.bNeedPlay)
                return;

            cvdp.uRTSPPath = vdOpener.DoPlayTargetVD(cvdp.DVObj, cvdp.drOriginChInfo, cvdp.strDeviceName, cvdp.bCoverNeedShowLive);
            cvdp.bNeedPlay = false;
        }

        private void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            // Too many logins: the decoder is hidden and its panel says so.
            if (e.theInfo.Contains("Too many user login"))
            {
                AxVideoDecoderObj vdobj = sender as AxVideoDecoderObj;
                UIThreadWork(this, () =>
                {
                    ChannelVDPlay cvdp = lstVDChannelPlay.Find(cvp => cvp.DVObj == vdobj);
                    if (cvdp != null)
                    {
                        vdobj.Visible = false;
                        cvdp.pVD.BackgroundImage = Properties.Resources.too_many_users;
                        cvdp.pVD.BackgroundImageLayout = ImageLayout.Zoom;
                    }
                });
            }
        }
        #endregion

        #region Load and close
        private void FixedVDPlayer_Load(object sender, EventArgs e)
        {
            bIsShow = true;

            DoPlayPreSettingDevice();
            // The poll starts after the layout so the hover and PTZ work finds the cells built.
            tCheckEMAP.Start();
        }

        private void FixedVDPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every live view is closed and its decoder released; the form then closes and the
            // program ends.
            bIsShow = false;
            tCheckEMAP.Stop();
            foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
            {
                cvdp.DVObj.get_LiveClose(0);
                cvdp.DVObj.get_Release(0);
            }
        }
        #endregion
    }
}
