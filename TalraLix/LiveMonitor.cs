/*
 * Shows live MJPEG video from several cameras in a borderless window on one chosen screen, in a
 * grid sized to the device count. A one-second timer polls a remote selections table. A changed
 * area rebuilds the grid from that area's devices; a changed device either zooms to its cell or
 * rebuilds the grid as a single cell. Changes are handled through WaitWindow.Show callbacks, and
 * grid work is passed to the UI thread through UIThreadWork. A pool of 36 button-and-decoder
 * pairs, made once on load, is reused by every rebuild, so no layout may exceed 6 by 6.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Timers;
using System.Drawing;
using System.ComponentModel;
using DataAccessLibrary;
using System.Diagnostics;
using Jacksonsoft;
using MjpegProcessor;
using System.Linq;
using TalraLix.Properties;


namespace TalraLix
{
    public class LiveMonitor : Form
    {
        /// <summary>
        /// The pool built by DoInitSetupGUI. In the current grid, channel i sits at row i / columns
        /// and column i % columns.
        /// </summary>
        private List<ChannelPlay> lstChannelPlay;
        private System.Timers.Timer tCheckEMAP;
        /// <summary>
        /// Device count of the latest query. GetSingleDeviceInfo sets it to 1 and GetAreaDevice to
        /// its row count, and DoReuseSetupGUI fills only that many cells.
        /// </summary>
        public int iChannels_ = 0;
        DataAccessLibrary.MySQL_DataAccess da = new DataAccessLibrary.MySQL_DataAccess();
        private TableLayoutPanel tlpLive;
        /// <summary>
        /// Held for a whole poll, so a timer tick that fires while the previous one is still
        /// working waits for it.
        /// </summary>
        private object syncRoot = new Object();
        public bool bIsShow = false;
        /// <summary>
        /// The selection seen in the previous poll. "0" stands for no area or device, which matches
        /// what ResetSelections writes.
        /// </summary>
        private string strPreAreaId = "0";
        private string strPreDeviceId = "0"; 
        /// <summary>
        /// The selection read in the latest poll. The play methods read these fields directly.
        /// </summary>
        private string strCurrentAreaId = "0";
        private string strCurrentDeviceId = "0";
        /// <summary>
        /// Index into Screen.AllScreens, taken from arr[0].
        /// </summary>
        private int iScreenId = 0;
         
        /// <summary>
        /// Host and port of the database that holds the selections table; they are passed to each
        /// remote query.
        /// </summary>
        private string strSelectionIp_ = "127.0.0.1";
        private string strSelectionPort_ = "3306"; 

        private System.ComponentModel.IContainer components = null;



        /// <summary>
        /// Only arr[0], the screen index, is read. With an empty array every setup step is skipped,
        /// including InitializeComponent and the timer. A non-numeric arr[0] makes Convert.ToInt32
        /// throw.
        /// </summary>
        public LiveMonitor(string[] arr)
        { 
            if (arr.Length > 0)
            {
                iScreenId = Convert.ToInt32(arr[0]);
                InitializeComponent();
                // Clearing the shared selection makes the first poll read "0" for both ids, equal
                // to the starting previous values, so nothing is replayed unless the selection
                // changes first. Load does the initial area play itself.
                ResetSelections();
                SetWindowPosition(iScreenId);
                // Not started here; AdvPlayer_Load starts it after the first grid is built.
                tCheckEMAP = new System.Timers.Timer(1000); 
                tCheckEMAP.Elapsed += new ElapsedEventHandler(tCheckEMAP_Elapsed);
            }
        }


        #region GUI Setup

        private void SetWindowPosition(int iScreenID)
        {
            // Throws IndexOutOfRangeException when iScreenID is not below the number of screens.
            Screen screen = Screen.AllScreens[iScreenID]; 
            this.Left = screen.WorkingArea.Left;
            this.Top = screen.WorkingArea.Top;
            this.Width = screen.WorkingArea.Width;
            this.Height = screen.WorkingArea.Height; 
        }


        #endregion

        #region Data Query

        /// <summary>
        /// Doubles each backslash, then each single quote, so the value fits inside a quoted SQL
        /// literal: a'b\c becomes a''b\\c. Null passes through, and string.Format then inserts an
        /// empty string.
        /// </summary>
        private static string EscapeSqlValue(string strValue)
        {
            if (strValue == null)
                return strValue;
            return strValue.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Looks up one device together with its additional data, media server row and group.
        /// iChannels_ becomes 1 whatever the row count, so callers check Rows.Count before building
        /// a layout.
        /// </summary>
        private DataTable GetSingleDeviceInfo(string strDeviceId)
        {
            string selectString = string.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id WHERE A.device_id = '{0}'", EscapeSqlValue(strDeviceId));
            DataTable dtDevices = da.GetInfoData(selectString).Tables[0];  
            iChannels_ = 1;
            return dtDevices;
        }
        
        /// <summary>
        /// Area "0" selects up to 35 devices across all areas, ordered by device id; any other id
        /// selects every device mapped to that area. In both queries the SourceCh filter on a
        /// left-joined table also drops devices that have no media server row, because a comparison
        /// with NULL is never true.
        /// </summary>
        private DataTable GetAreaDevice(string strAreaId)
        {
            string selectString = ""; 
            if (strAreaId == "0")
            {
                 selectString = string.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id WHERE C.SourceCh != '/ch0' ORDER BY A.device_id LIMIT 0, 35");
            }
            else
            {
                selectString = string.Format("SELECT * FROM privilege_device_area_mapping AS A LEFT JOIN privilege_device AS B ON A.device_id = B.device_id LEFT JOIN privilege_device_additional AS C ON A.device_id = C.device_id LEFT JOIN avmediaserver AS D ON A.device_id = D.DeviceId LEFT JOIN privilege_device_group AS E ON B.device_group_id = E.device_group_id WHERE A.area_id = '{0}' AND  D.SourceCh != '/ch0'", EscapeSqlValue(strAreaId));
            }
            
            DataTable dtDevices = da.GetInfoData(selectString).Tables[0];
            // Setting DeviceId as the primary key throws if any DeviceId is repeated or null.
            DataColumn[] dctPrimaryKeyColumns = new DataColumn[1];
            dctPrimaryKeyColumns[0] = dtDevices.Columns["DeviceId"];
            dtDevices.PrimaryKey = dctPrimaryKeyColumns;
            iChannels_ = dtDevices.Rows.Count; 
            return dtDevices;
            
        }


        #endregion

        #region Selection

        /// <summary>
        /// Writes "0" to the area, device and event columns of every row of the shared selections
        /// table, so this screen starts with nothing chosen.
        /// </summary>
        private void ResetSelections()
        {
            string updateString = string.Format("UPDATE selections SET areaid='0', deviceid='0', eventid='0'");
            da.UpdateRemoteInfoData(updateString, strSelectionIp_, strSelectionPort_);  
        }
        
        /// <summary>
        /// Reads only the first row; with no rows the current values stay as they were, so no
        /// change is reported. The current values are copied into the previous ones before
        /// returning, so each change is reported only once.
        /// </summary>
        private void GetCurrentSelections(out bool bNeedChangeArea, out bool bNeedChangeDevice)
        {
            bNeedChangeArea = false;
            bNeedChangeDevice = false;

            string selectString = string.Format("SELECT * FROM selections");
            DataTable dtSelections = da.GetRemoteInfoData(selectString, strSelectionIp_, strSelectionPort_).Tables[0];
            if (dtSelections.Rows.Count > 0)
            {
                DataRow dr = dtSelections.Rows[0];
                strCurrentAreaId = dr["areaid"].ToString();
                strCurrentDeviceId = dr["deviceid"].ToString(); 
            }
 

            if (strPreAreaId != strCurrentAreaId)
                bNeedChangeArea = true;

            if (strPreDeviceId != strCurrentDeviceId)
                bNeedChangeDevice = true;
            
            strPreAreaId = strCurrentAreaId;
            strPreDeviceId = strCurrentDeviceId;
        }

        #endregion Selection

        #region Emap Engine

        /// <summary>
        /// Raised each second on a timer thread, not on the UI thread.
        /// </summary>
        private void tCheckEMAP_Elapsed(object sender, ElapsedEventArgs e)
        { 
            lock (syncRoot)
            {
                bool bChangeArea = false;
                bool bChangeDevice = false;
                
                // check selection
                GetCurrentSelections(out bChangeArea, out bChangeDevice);
                
                // A selected device takes priority. If a device is selected and the area changes in
                // the same poll, the area change is already stored as seen and is not reported
                // again; a device cleared to "0" leaves the area change to be shown.
                if (bChangeDevice && strCurrentDeviceId != "0")
                    DoPlaySingleDevice();
                else if (bChangeArea)
                    DoPlayAreaDevices("Changing area...");

            }
        }

        /// <summary>
        /// Passes the device id as a WaitWindow argument, but DoPlaySingleChannel reads
        /// strCurrentDeviceId instead.
        /// </summary>
        private void DoPlaySingleDevice()
        { 
            string strMsg = string.Format("Changing to selected device...");
            WaitWindow.Show(new EventHandler<WaitWindowEventArgs>(DoPlaySingleChannel), strMsg, new object[] { strCurrentDeviceId });
        }


        /// <summary>
        /// In the same way, DoPlayAllChannel reads strCurrentAreaId rather than the argument.
        /// </summary>
        private void DoPlayAreaDevices(string strMsg)
        {
            WaitWindow.Show(new EventHandler<WaitWindowEventArgs>(DoPlayAllChannel), strMsg, new object[] { strCurrentAreaId });
        }






        #endregion

        #region Operation

        /// <summary>
        /// From a worker thread the code is queued with BeginInvoke and the call returns at once,
        /// so later steps can run before it. On the UI thread the code runs immediately.
        /// </summary>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code();
        }

        /// <summary>
        /// Picks the smallest listed grid that holds every row, with columns listed before rows: 14
        /// rows give 4 by 4, and 5 rows give 3 by 2. Zero rows or more than 36 leave iX at 0, and
        /// nothing is rebuilt.
        /// </summary>
        public void SetLayoutView(DataTable dt)
        {
            int iX = 0;
            int iY = 0;


            // Need display 31~36 devices layout ==> 6 X 6
            if (dt.Rows.Count > 30 && dt.Rows.Count <= 36)
            {
                iX = 6;
                iY = 6;
            }
            // Need display 26~30 devices layout ==> 6 X 5
            else if (dt.Rows.Count > 25 && dt.Rows.Count <= 30)
            {
                iX = 6;
                iY = 5;
            }
            // Need display 21~25 devices layout ==> 5 X 5
            else if (dt.Rows.Count > 20 && dt.Rows.Count <= 25)
            {
                iX = 5;
                iY = 5;
            }
            // Need display 17~20 devices layout ==> 5 X 4
            else if (dt.Rows.Count > 16 && dt.Rows.Count <= 20)
            {
                iX = 5;
                iY = 4;
            }
            // Need display 13~16 devices layout ==> 4 X 4
            else if (dt.Rows.Count > 12 && dt.Rows.Count <= 16)
            {
                iX = 4;
                iY = 4;
            }
            // Need display 10~12 devices layout ==> 4 X 3
            else if (dt.Rows.Count > 9 && dt.Rows.Count <= 12)
            {
                iX = 4;
                iY = 3;
            }
            // Need display 7~9 devices layout ==> 3 X 3
            else if (dt.Rows.Count > 6 && dt.Rows.Count <= 9)
            {
                iX = 3;
                iY = 3;
            }
            // Need display 5~6 devices layout ==> 3 X 2
            else if (dt.Rows.Count > 4 && dt.Rows.Count <= 6)
            {
                iX = 3;
                iY = 2;
            }
             // Need display 2~4 devices layout ==> 2 X 2
            else if (dt.Rows.Count > 1 && dt.Rows.Count <= 4)
            {
                iX = 2;
                iY = 2;
            }
            // Need display 1 device layout ==> 1 X 1
            else if (dt.Rows.Count == 1)
            {
                iX = 1;
                iY = 1;
            }


            if (iX > 0 && iY > 0)
            {
                // The queued rebuild gets the count of the query that gave dt, not of a later one.
                int iCount = iChannels_;
                UIThreadWork(this, delegate()
                {
                    iChannels_ = iCount;
                    DoReuseSetupGUI(iX, iY, dt);
                });
            }

        }

        /// <summary>
        /// Must run on the UI thread after DoInitSetupGUI, since it reuses lstChannelPlay and
        /// expects the current table to have no more cells than the pool.
        /// </summary>
        public void DoReuseSetupGUI(int iX, int iY, DataTable dt)
        { 
            //Stop all Channel
            DoStopAllChannel();
            // Blanking every id keeps a device from the old layout from being matched by
            // DoPlaySingleChannel.
            foreach (ChannelPlay cp in lstChannelPlay)
                cp.strDeviceId = "";
            int iIndex = 0;
            // The buttons leave the old table before it is disposed, because disposing a control
            // also disposes its child controls and these buttons are reused.
            for (int x = 0; x < tlpLive.RowCount; x++)
            {
                for (int y = 0; y < tlpLive.ColumnCount; y++)
                    tlpLive.Controls.Remove(lstChannelPlay[iIndex++].btnMJPEG);
            }
            this.Controls.Remove(tlpLive);
            tlpLive.Dispose();



            
            tlpLive = new TableLayoutPanel();
            tlpLive.BackColor = Color.Black;
            tlpLive.Dock = DockStyle.Fill;
            tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
            
            // Each column gets an equal percent share; 4 columns get 25 each.
            tlpLive.ColumnCount = iX; 
            for (int x = 0; x < iX; x++)
                tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f / iX));
            
            tlpLive.RowCount = iY;
            for (int y = 0; y < iY; y++)
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f / iY));
            
            this.Controls.Add(tlpLive);


            // Cells fill row by row. A cell past iChannels_ stays empty but still advances iIndex,
            // which keeps channel i at cell i.
            iIndex = 0;
            for (int y = 0; y < tlpLive.RowCount; y++)
            {
                for (int x = 0; x < tlpLive.ColumnCount; x++)
                {
                    if (iIndex < iChannels_)
                    {
                        DataRow dr = dt.Rows[iIndex];
                        int iPort = Convert.ToInt32(dr["SourcePort"].ToString());

                        // For an NVR the channel number in ScaledSourceCh is added to the port:
                        // SourcePort 8000 with "/ch3" gives 8003.
                        if (dr["is_NVR"].ToString() == "1")
                        {
                            int iSourceCh = Convert.ToInt32(dr["ScaledSourceCh"].ToString().Replace("/ch", ""));
                            iPort += iSourceCh;
                        }

                        tlpLive.Controls.Add(lstChannelPlay[iIndex].btnMJPEG, x, y);
                        lstChannelPlay[iIndex].iTableX = x;
                        lstChannelPlay[iIndex].iTableY = y;
                        lstChannelPlay[iIndex].strDeviceId = dr["DeviceId"].ToString();
                        lstChannelPlay[iIndex].strDeviceName = dr["device_name"].ToString();
                        lstChannelPlay[iIndex].btnMJPEG.Name = dr["DeviceId"].ToString();
                        lstChannelPlay[iIndex].btnMJPEG.Text = dr["device_name"].ToString();
                        string strUri = string.Format("{0}:{1}", dr["SourceIp"].ToString(), iPort.ToString());

                        // Each decoder starts its MJPEG request with the device's own credentials,
                        // and its frames then arrive through mjpeg_FrameReady.
                        lstChannelPlay[iIndex].mDecoder.ParseStream(new Uri(string.Format("http://{0}/cgi-bin/guest/Video.cgi?media=MJPEG&resolution=CIF", strUri)),
                            dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString());
                    }
                    iIndex++;
                }
            }
              
        }

        /// <summary>
        /// Creates the 36-slot pool once, on load: one flat button per cell, each paired with a
        /// decoder whose frame and error events come to this form. The table built by the designer
        /// is replaced by a new one that holds all the buttons.
        /// </summary>
        public void DoInitSetupGUI(int iX, int iY)
        {
            lstChannelPlay = new List<ChannelPlay>();

            this.Controls.Remove(tlpLive);

            tlpLive = new TableLayoutPanel();
            tlpLive.BackColor = Color.Black;
            tlpLive.Dock = DockStyle.Fill;
            tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;

            tlpLive.ColumnCount = iX;
            for (int x = 0; x < iX; x++)
                tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f / iX));

            tlpLive.RowCount = iY;
            for (int y = 0; y < iY; y++)
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f / iY));

            for (int y = 0; y < iY; y++)
            {
                for (int x = 0; x < iX; x++)
                {
                    Button btnMJPEG = new Button();
                    btnMJPEG.Dock = DockStyle.Fill;
                    btnMJPEG.FlatStyle = FlatStyle.Flat;
                    btnMJPEG.Margin = new Padding(0); 
                    btnMJPEG.Text = "";
                    btnMJPEG.TextAlign = ContentAlignment.BottomLeft;
                    btnMJPEG.ForeColor = Color.White; 


                    tlpLive.Controls.Add(btnMJPEG, x, y);

                    ChannelPlay chPlay = new ChannelPlay();
                    chPlay.btnMJPEG = btnMJPEG;
                    chPlay.iTableX = x;
                    chPlay.iTableY = y;
                    chPlay.strDeviceId = "";
                    chPlay.strDeviceName = "";


                   MjpegDecoder mjpeg = new MjpegDecoder();
                   mjpeg.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);
                   mjpeg.Error += new EventHandler<MjpegProcessor.ErrorEventArgs>(mjpeg_Error);
                   chPlay.mDecoder = mjpeg;

                    lstChannelPlay.Add(chPlay);
                }
            }
            this.Controls.Add(tlpLive);

        }

        /// <summary>
        /// Zooms to one cell without rebuilding: that cell's row and column get 100 percent and all
        /// others get 0. Find returns null for an unknown id, so callers first check that the id is
        /// present, as DoPlaySingleChannel does.
        /// </summary>
        private void ScaleAssignedChannel(string strDevieId)
        {
            ChannelPlay chObject = lstChannelPlay.Find(delegate(ChannelPlay cp)
            {
                return cp.strDeviceId == strDevieId;
            }
            );

            for (int y = 0; y < tlpLive.RowCount; y++)
            { 
                if (y == chObject.iTableY) 
                    tlpLive.RowStyles[y].Height = 100;
                else
                    tlpLive.RowStyles[y].Height = 0;
            }
            for (int x = 0; x < tlpLive.ColumnCount; x++)
            { 
                if (x == chObject.iTableX)
                    tlpLive.ColumnStyles[x].Width = 100; 
                else
                    tlpLive.ColumnStyles[x].Width = 0;
            }
        }

        /// <summary>
        /// Logs the decoder's error and stops that stream. Any exception from StopStream is logged
        /// and swallowed, so the handler does not throw.
        /// </summary>
        private void mjpeg_Error(object sender, MjpegProcessor.ErrorEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine(string.Format("MJPEG-ERROR-{0}", e.Message));
            System.Diagnostics.Debug.WriteLine(string.Format("MJPEG-ERROR-{0}", e.ErrorCode.ToString()));
            try
            {
                ((MjpegDecoder)sender).StopStream();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(string.Format("MJPEG-ERROR-{0}", ex.Message));
            }
        }

        /// <summary>
        /// Finds the channel by decoder reference and shows the frame stretched over its button; a
        /// sender not found in lstChannelPlay is ignored. If the image cannot be set, that stream
        /// is stopped and the exception is logged.
        /// </summary>
        private void mjpeg_FrameReady(object sender, FrameReadyEventArgs e)
        {
            ChannelPlay chObject = lstChannelPlay.Find(delegate(ChannelPlay cp)
                {
                    return cp.mDecoder == ((MjpegDecoder) sender);
                }
            );

            if (chObject != null)
            {
                try
                {
                    chObject.btnMJPEG.BackgroundImage = e.Bitmap;
                    chObject.btnMJPEG.BackgroundImageLayout = ImageLayout.Stretch;
                }
                catch(Exception ex)
                {
                    chObject.mDecoder.StopStream();
                    System.Diagnostics.Debug.WriteLine(string.Format("MJPEG-ERROR-{0}", ex.Message));
                    System.Diagnostics.Debug.WriteLine(string.Format("MJPEG-ERROR-{0}", ex.Source));
                    System.Diagnostics.Debug.WriteLine(string.Format("MJPEG-ERROR-{0}", ex.StackTrace));
                }
            }
        }



        /// <summary>
        /// A device already in the grid is zoomed to. Otherwise its row is fetched and the grid is
        /// rebuilt as a single cell. The zoom lasts until a rebuild or another zoom.
        /// </summary>
        public void DoPlaySingleChannel(object sender, WaitWindowEventArgs e)
        {
            if(lstChannelPlay.Where(cp=>cp.strDeviceId == strCurrentDeviceId).Count() > 0)
            {
                UIThreadWork(this, delegate()
                {
                    ScaleAssignedChannel(strCurrentDeviceId);
                });
            }
            else
            {
                DataTable dtDevices = GetSingleDeviceInfo(strCurrentDeviceId);
                if (dtDevices.Rows.Count > 0)
                    SetLayoutView(dtDevices);
            }
            
        }


        /// <summary>
        /// An area with no rows leaves the grid as it was.
        /// </summary>
        public void DoPlayAllChannel(object sender, WaitWindowEventArgs e)
        { 
            DataTable dtDevices = GetAreaDevice(strCurrentAreaId); 
            if (dtDevices.Rows.Count > 0)
                SetLayoutView(dtDevices); 
        }

        /// <summary>
        /// Stops every decoder in the pool, whether or not it has a device.
        /// </summary>
        public void DoStopAllChannel()
        {
            for (int x = 0; x < lstChannelPlay.Count; x++)
            {
                lstChannelPlay[x].mDecoder.StopStream();
            }
        }
        
        
        
        
        #endregion

        #region Events
        /// <summary>
        /// The order matters. DoInitSetupGUI runs inline here because Load is on the UI thread, so
        /// the pool exists before DoPlayAreaDevices rebuilds the grid, and only then does polling
        /// start.
        /// </summary>
        private void AdvPlayer_Load(object sender, EventArgs e)
        {
            bIsShow = true;
            
            GetAreaDevice(strCurrentAreaId);
            UIThreadWork(this, delegate()
            {
                DoInitSetupGUI( 6, 6); //Init 6*6
            });
          
            DoPlayAreaDevices("Starting Initial Playing..");
 
            tCheckEMAP.Start();
        }

        /// <summary>
        /// Closing only hides the form and stops polling. The form stays alive and can be shown
        /// again, and the decoders are not stopped here.
        /// </summary>
        private void AdvPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            //Cancel the Closing event from closing the form. 
            e.Cancel = true;
            bIsShow = false;
            tCheckEMAP.Stop(); 
            //Hide window.
            this.Hide();

        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 2 by 2 placeholder table that DoInitSetupGUI replaces on load, and hooks up
        /// Load and FormClosing. The manual start position lets the bounds set by SetWindowPosition
        /// take effect.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpLive = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tlpLive
            // 
            this.tlpLive.ColumnCount = 2;
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpLive.Location = new System.Drawing.Point(0, 0);
            this.tlpLive.Name = "tlpLive";
            this.tlpLive.RowCount = 2;
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Size = new System.Drawing.Size(284, 262);
            this.tlpLive.TabIndex = 0;
            // 
            // LiveMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.tlpLive);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LiveMonitor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "LiveMonitor";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdvPlayer_FormClosing);
            this.Load += new System.EventHandler(this.AdvPlayer_Load);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
