/*
 * Shows a borderless window on one chosen screen with a 2×3 grid of live video cells, each cell
 * hosted by an out-of-process add-in. The constructor reads the screen, the layout setting and the
 * flags from its arguments. It then loads the layout's comma-separated per-cell settings and the
 * direct-camera table from MySQL. On Load a pool thread queues DoPrepareMixedAddIns onto the UI
 * thread while a wait window polls bIsPrepare. That step starts the add-in processes, puts one
 * add-in control in each cell, applies the scales and queues a DoPlayStreaming worker for each
 * cell not marked "1". Each worker opens its camera rows as channels and records them in
 * htPlayDevice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using System.AddIn.Hosting;
using System.Collections.ObjectModel;
using System.IO;
using DataAccessLibrary;
using CMS.Utility;
using Jacksonsoft;
using WCE.HostAddInViews;

namespace FixedMonitor
{
    public partial class LiveMonitor : Form
    {
        /// <summary>
        /// Every query goes through this object, and each caller uses only the first table of the
        /// DataSet it returns.
        /// </summary>
        private MySQL_DataAccess da = new MySQL_DataAccess();
        /// <summary>
        /// DoPrepareMixedAddIns holds this lock only while it resets the lists and queues its UI
        /// work, because BeginInvoke returns before the add-ins are built.
        /// </summary>
        private object syncRoot = new Object();
        /// <summary>
        /// Holds one add-in per grid cell in row-major order, the same order the per-cell setting
        /// arrays use.
        /// </summary>
        private Collection<IAMCCtrlAddIn> addIns = new Collection<IAMCCtrlAddIn>();
        /// <summary>
        /// Host processes shared by the cells; LiveMonitor_FormClosing shuts each of them down.
        /// </summary>
        private List<AddInProcess> addInProc = new List<AddInProcess>();
        private int iScreenId = 0;
        private int iLayoutSettingId_ = 0;
        private string strUserId_ = "0";
        /// <summary>
        /// Cap on channels opened across all cell workers together, compared against
        /// iCurrentPlayChannels before each open.
        /// </summary>
        private int iPlayLimit_ = 96;

        /// <summary>
        /// Maps "cellIndex_channel" to a device id for every row a worker handled.
        /// </summary>
        private Hashtable htPlayDevice = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// These three arrays come from the nvr_setting columns play_args, play_path and live_type,
        /// one entry per cell. Each needs at least six entries, because the loops index them for
        /// all six cells.
        /// </summary>
        private string[] arrScaleIndex;
        private string[] arrScaleNum;
        private string[] arrDisplaytype;
        private bool bIsRemote_ = false;
        /// <summary>
        /// Keyed on DeviceId so that the streaming workers can use Rows.Contains and Rows.Find.
        /// </summary>
        private DataTable dtCameraDirect = new DataTable();
        private List<string> lstCameraDirect = new List<string>();

        /// <summary>
        /// Arguments are screen index, layout setting id, user id and remote flag, in that order.
        /// With fewer than two arguments, or a layout setting id without a row, nothing more runs
        /// here, and the form stays bare.
        /// </summary>
        public LiveMonitor(string[] arr)
        {
            if (arr.Length > 1)
            {
                // Convert.ToInt32 throws FormatException on non-numeric text, and that exception
                // leaves the constructor.
                iScreenId = Convert.ToInt32(arr[0]);
                iLayoutSettingId_ = Convert.ToInt32(arr[1]);
                if (arr.Length > 2)
                    strUserId_ = arr[2];
                // Convert.ToBoolean accepts "true" or "false" in any case and throws on any other
                // text.
                if (arr.Length > 3)
                    bIsRemote_ = Convert.ToBoolean(arr[3]);

                // Returning here also skips InitializeComponent, so tlpLive is never created and
                // the Load handler is never attached.
                if (!GetScaleInfo())
                    return;
                // Must be loaded before any streaming worker runs, since the workers look up
                // direct cameras in this table.
                GetDirectCameraInfo();

                InitializeComponent();
                // The form's bounds are taken from the working area of the chosen screen, and this
                // runs after the designer code has set its size.
                SetWindowPosition(iScreenId);

                Language lm = new Language();
                String strWorkingFolder = Application.StartupPath;
                Hashtable htMap = new Hashtable();
                // LoadXML returns a map of localized strings for the AlertDialog page, which
                // replaces the empty table created just above.
                htMap = lm.LoadXML(strWorkingFolder, Language.Page.AlertDialog);

                // The title needs the key PreDefinedViewTitle to be present in the loaded map.
                this.Text = htMap["PreDefinedViewTitle"].ToString();
            }
        }

        /// <summary>
        /// The index must be below the number of attached screens: an id of 1 on a machine with one
        /// monitor throws IndexOutOfRangeException.
        /// </summary>
        private void SetWindowPosition(int iScreenID)
        {
            // default location
            Screen currentScreen = Screen.AllScreens[iScreenID];
            this.Left = currentScreen.WorkingArea.Left;
            this.Top = currentScreen.WorkingArea.Top;
            this.Width = currentScreen.WorkingArea.Width;
            this.Height = currentScreen.WorkingArea.Height;
        }

        private void GetDirectCameraInfo()
        {
            // The streaming worker can swap a mapping row for a row from this table and then reads
            // columns such as ocx_format, is_NVR and the quality settings from it. Those columns
            // must therefore arrive through B.*.
            string strCMD = string.Format(@"SELECT A.DeviceId, A.device_group_id, A.live_format, A.SourceIp, A.SourcePort, A.SourceUserId, A.SourceUserPw, " +
                                           "B.*, A.device_name " +
                                           "FROM privilege_device_camera_direct AS A " +
                                           "LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id " +
                                           "LEFT JOIN privilege_device AS C ON A.DeviceId = C.device_id");
            dtCameraDirect = da.GetInfoData(strCMD).Tables[0];

            DataColumn[] dcPrimary = new DataColumn[1];
            dcPrimary[0] = dtCameraDirect.Columns["DeviceId"];
            // Rows.Contains and Rows.Find need this key, and setting it throws if two rows share a
            // DeviceId.
            dtCameraDirect.PrimaryKey = dcPrimary;
        }

        private bool GetScaleInfo()
        {
            bool bResult = false;

            // The layout id is compared as text against nvr_id.
            string strCMD = String.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'", iLayoutSettingId_.ToString());
            DataTable dtNVRInfo = da.GetInfoData(strCMD).Tables[0];
            // With no matching row the method returns false and the constructor stops.
            if (dtNVRInfo.Rows.Count > 0)
            {
                DataRow dr = dtNVRInfo.Rows[0];

                bResult = true;
                try
                {
                    // scale
                    arrScaleIndex = dr["play_args"].ToString().Split(',');
                    arrScaleNum = dr["play_path"].ToString().Split(',');
                    arrDisplaytype = dr["live_type"].ToString().Split(',');
                }
                catch (Exception e)
                {
                    bResult = false;
                    Debug.WriteLine(e.Message);
                }
            }

            return bResult;
        }

        /// Marshalling the request back to the UI thread.
        void UIThreadWork(System.Windows.Forms.Control ctl, MethodInvoker code)
        {
            // Called from a pool thread, BeginInvoke queues the delegate to the UI thread and
            // returns at once. Called on the UI thread, the delegate runs inline before this
            // method returns.
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code();
        }

        static Collection<AddInToken> GetAddInTokens(Type t)
        {
            // The store is looked up under the process's current directory, which can differ from
            // Application.StartupPath.
            string strStoragePath = Path.Combine(Environment.CurrentDirectory, "Pipeline");
            Collection<AddInToken> tokens = AddInStore.FindAddIns(t, strStoragePath);
            if (tokens.Count == 0)
            {
                // This is called inside the UI-thread delegate, so the message box is shown from
                // the UI thread. An empty collection is still returned.
                MessageBox.Show("No Add-In Tokens were found.");
            }

            return tokens;
        }

        /// <summary>
        /// Queued from LiveMonitor_Load; state is unused.
        /// </summary>
        private void DoPrepareMixedAddIns(object state)
        {
            lock (syncRoot)
            {
                // Fresh lists mean that a repeat run does not keep the add-ins or processes of an
                // earlier one.
                addIns = new Collection<IAMCCtrlAddIn>();
                addInProc = new List<AddInProcess>();

                UIThreadWork(this, () =>
                {
                    Collection<AddInToken> tokens = GetAddInTokens(typeof(IAMCCtrlAddIn));
                    // Without an add-in the cells stay empty and the wait window closes.
                    if (tokens.Count == 0)
                    {
                        bIsPrepare = true;
                        return;
                    }

                    // tlpVD
                    tlpLive.SuspendLayout();

                    // Six processes are started. With the 2×3 grid, iP % 6 gives each cell its own
                    // process.
                    for (int i = 0; i < 6; i++)
                    {
                        AddInProcess proc = new AddInProcess();

                        proc.Start();
                        Process p;
                        p = Process.GetProcessById(proc.ProcessId);
                        p.PriorityClass = ProcessPriorityClass.RealTime;

                        addInProc.Add(proc);
                    }

                    // mix
                    int iP = 0;
                    for (int x = 0; x < tlpLive.RowCount; x++)
                    {
                        for (int y = 0; y < tlpLive.ColumnCount; y++)
                        {
                            IAMCCtrlAddIn v = null;

                            // Every cell activates the first token found, with full trust, in
                            // process iP % 6; cell 4, for example, lands in process 4.
                            v = tokens[0].Activate<IAMCCtrlAddIn>(addInProc[iP % addInProc.Count], AddInSecurityLevel.FullTrust);
                            Control c = null;

                            c = v.GetControl();

                            c.Margin = new Padding(0);
                            c.AllowDrop = false;
                            c.Dock = DockStyle.Fill;

                            // TableLayoutPanel.Controls.Add takes the column first and then the
                            // row.
                            tlpLive.Controls.Add(c, y, x); // col, row
                            addIns.Add(v);
                            // This sleep runs on the UI thread, so the six cells block it for
                            // about 300 ms in all.
                            Thread.Sleep(50);

                            // CtrlId is iP / 6, which is 0 for all six cells.
                            Debug.WriteLine("AddInProc=>" + (iP % addInProc.Count).ToString() + ", PID=>" + addInProc[iP % addInProc.Count].ProcessId.ToString() + ", CtrlId=>" + (iP / addInProc.Count).ToString() + ", i=" + x.ToString() + ", j=" + y.ToString());
                            iP++;
                        }
                    }

                    // tlpVD
                    tlpLive.ResumeLayout(true);
                    // The scales and streams below are applied only after the cells have been laid
                    // out.
                    tlpLive.PerformLayout();

                    this.Refresh();

                    // set preset view II
                    DoPrepareLayout();
                    // play thread
                    DoParaPlayThread();
                    // BeginInvoke returns at once, so the flag is set here, once the add-ins exist.
                    bIsPrepare = true;
                } );
            }
        }

        // prepare layout ;
        private void DoPrepareLayout()
        {
            // Runs on the UI thread after every cell has an add-in, so addIns[iP] exists for all
            // six cells.
            int iA = 0, iP = 0;
            for (int x = 0; x < tlpLive.RowCount; x++)
            {
                for (int y = 0; y < tlpLive.ColumnCount; y++)
                {
                    // iP walks every cell and indexes the setting arrays and addIns, which holds
                    // one add-in per cell. iA advances only for cells not marked "1".
                    if (arrDisplaytype[iP] != "1")
                    {
                        IAMCCtrlAddIn v = addIns[iP];

                        // The scale comes from the cell's play_args entry. Cells marked "1" in
                        // live_type keep their add-in but get no scale, drag setting or stream.
                        v.SetScaleView(Convert.ToInt32(arrScaleIndex[iP]));
                        v.SetDrag(0);

                        iA++;
                    }
                    iP++;
                }
            }
        }

        // play thread ;
        private void DoParaPlayThread()
        {
            // iK is the running offset into the mapping rows and iP is the cell index. iA numbers
            // only the cells that are played.
            int iA = 0, iK = 0, iScaleVideoNum = 0, iP = 0;
            // Cleared before any worker is queued, because the workers use Hashtable.Add and a key
            // left from an earlier run would throw.
            htPlayDevice.Clear();

            for (int x = 0; x < tlpLive.RowCount; x++)
            {
                for (int y = 0; y < tlpLive.ColumnCount; y++)
                {
                    if (arrDisplaytype[iP] != "1")
                    {
                        iScaleVideoNum = Convert.ToInt32(arrScaleNum[iP]);
                        // The query runs here on the UI thread. For example, cells with play_path
                        // "4,9" get rows 0–3 and then rows 4–12.
                        DataTable dtPersent = GetSpecificData(iK, iScaleVideoNum);

                        // The state array is built now, so each worker gets this cell's add-in and
                        // rows even though iP keeps changing.
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            DoPlayStreaming(state);
                        }, new object[] { addIns[iP], dtPersent, iA, Convert.ToInt32(arrScaleNum[iP]) });

                        iA++;
                    }
                    // A cell marked "1" adds the last count that was read, or 0 if no count has
                    // been read yet, before the offset moves on.
                    iK += iScaleVideoNum;
                    iP ++; //arrScaleNum
                }
            }
        }

        /// <summary>
        /// Builds a MySQL "LIMIT offset,count" clause. Start 4 with count 9 gives "LIMIT 4,9", the
        /// 5th to 13th rows by rowid. A start of -1 or a count of 0 or less returns all rows.
        /// </summary>
        private DataTable GetSpecificData(int iStartIndex, int iCount)
        {
            string strLIMIT = "";
            if ((iStartIndex != -1) && (iCount > 0))
                strLIMIT = string.Format("LIMIT {0},{1}", iStartIndex.ToString(), iCount.ToString());

            // Only flag_enabled is filtered, so the rows come from every enabled layout's mappings
            // in rowid order, not only from iLayoutSettingId_.
            string strCMD = string.Format(@"SELECT * FROM nvr_camera_mapping AS Mapp " +
                                            "LEFT JOIN nvr_setting AS SETT ON Mapp.nvr_id = SETT.nvr_id " +
                                            "LEFT JOIN avmediaserver AS A ON Mapp.device_id = A.DeviceId " +
                                            "LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id " +
                                            "LEFT JOIN privilege_device_additional AS C ON B.device_id = C.device_id " +
                                            "LEFT JOIN privilege_device_group AS D ON B.device_group_id = D.device_group_id " +
                                            "WHERE SETT.flag_enabled='1' ORDER BY Mapp.rowid ASC {0}", strLIMIT);
            return da.GetInfoData(strCMD).Tables[0];
        }

        /// <summary>
        /// Runs on a pool thread, one run per played cell. Row i of the table becomes channel i of
        /// the cell's add-in.
        /// </summary>
        private void DoPlayStreaming(object state)
        {
            object[] arr = null;
            arr = (object[])state;

            IAMCCtrlAddIn v = (IAMCCtrlAddIn)arr[0];
            DataTable dt = (DataTable)arr[1];
            int iCtrl = (int)arr[2];
            int iScale = (int)arr[3];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow r = dt.Rows[i];

                // The channel is closed before any checks, so a row that is skipped still leaves
                // its channel closed.
                v.LiveClose(i);

                string strDevId = r["device_id"].ToString();
                DataRow row = r;    // avmediaserver join privilege

                try
                {
                    // Once the shared count reaches iPlayLimit_, each remaining row is recorded
                    // with device id "0".
                    if (iCurrentPlayChannels < iPlayLimit_)
                    {
                        // A row with device id "0" or an empty SourceIp is not opened but is still
                        // recorded under its own id.
                        if ((strDevId != "0") &&
                            (row["SourceIp"].ToString() != ""))
                        {
                            // Counted before the open is tried, so a row whose open throws below
                            // still counts against the limit.
                            Interlocked.Increment(ref iCurrentPlayChannels);

                            bool bIsDirectCH = false;
                            // A direct-camera row replaces the mapping row only when it has a
                            // group id. Otherwise the avmediaserver data is kept.
                            if (dtCameraDirect.Rows.Contains(r["DeviceId"]))
                            {
                                DataRow myRow = dtCameraDirect.Rows.Find(r["DeviceId"]);
                                if (myRow["device_group_id"].ToString() != "")
                                {
                                    row = myRow;    // privilege_device_camera_direct join privilege_device_group
                                    bIsDirectCH = true;
                                }
                            }

                            // For example, ocx_format "h264" becomes "H264_ULAW" locally and
                            // "H264" when remote.
                            string strFormat = string.Format("{0}_ULAW", row["ocx_format"].ToString().ToUpper());
                            if (bIsRemote_) strFormat = string.Format("{0}", row["ocx_format"].ToString().ToUpper());
                            v.SetStreamFormat(i, strFormat);    // H264_ULAW, MJPEG_ULAW, JPEG_ULAW

                            // Scale 9 or above uses remote_quality, 4 uses middle_quality and 1
                            // uses high_quality. Any other scale sets no resolution.
                            if (row["is_faraday"].ToString() == "1")
                            {
                                if (iScale >= 9)
                                    v.SetResolution(i, row["remote_quality"].ToString());
                                else if (iScale == 4)
                                    v.SetResolution(i, row["middle_quality"].ToString());	
                                else if (iScale == 1)
                                    v.SetResolution(i, row["high_quality"].ToString());	  
                            }

                            try
                            {
                                // A DBNull or non-numeric port throws here, and the catch below
                                // logs it before the worker moves to the next row.
                                int iCH = 0, iPort = Convert.ToInt32(row["SourcePort"]);
                                if (Convert.ToInt32(row["is_NVR"]) == 1)
                                {
                                    // Strips "/ch" from the source channel, so "/ch3" gives 3.
                                    // Channel 0 is not set for an NVR.
                                    iCH = Convert.ToInt32(r["ScaledSourceCh"].ToString().Replace("/ch", ""));
                                    if (iCH > 0)
                                        v.SetSingleChannel(i, iCH);

                                    // avmediaserver.nvr.ida0/ch0 (nvr) => ida0, ida1
                                    if (iScale == 1)
                                        v.SetMobilePath(i, 0);
                                    else
                                        v.SetMobilePath(i, 1);
                                }

                                // DVR
                                iCH = 0;
                                if (Convert.ToInt32(row["is_DVR"]) == 1)
                                {
                                    iCH = Convert.ToInt32(r["ScaledSourceCh"].ToString().Replace("/ch", ""));
                                    v.SetSingleChannel(i, iCH);
                                }

                                v.SetAutoRelogin(i, -1, 3000);
                                // The address and credentials come from whichever row was chosen
                                // above: the mapping row or the direct-camera row.
                                v.LiveOpen(i, row["SourceIp"].ToString(), iPort, row["SourceUserId"].ToString(), row["SourceUserPw"].ToString());

                                // non-DVR resize any resolution
                                if (Convert.ToInt32(row["is_DVR"]) == 0)
                                    v.SetResizeResolution(i, 1);

                                v.SetOverlayFlag(0);
                                v.AudioOff(i);

                                // set PTZ on
                                if (Convert.ToInt32(row["is_PTZ"]) == 1)
                                    v.PTZOn(i);

                                v.SetFocusRectFlag(0);
                                v.SetChannelTitle(i, row["device_name"].ToString());

                                // duo video resolution
                                if ((Convert.ToInt32(row["is_NVR"]) == 1) && (!bIsDirectCH))
                                {
                                    if (iScale != 1)
                                        v.SetSwitchResolutionFlag(i, 1);
                                    else
                                        v.SetSwitchResolutionFlag(i, 0);
                                }
                                else
                                {
                                    v.SetSwitchResolutionFlag(i, 1);

                                    if (bIsRemote_)
                                        v.SetSwitchResolution(i, row["high_quality"].ToString());
                                    else
                                        v.SetSwitchResolution(i, row["best_quality"].ToString());	
                                }

                                // A non-direct NVR channel is initialised as SLAVE with its
                                // channel number, and every other channel as MASTER.
                                if ((Convert.ToInt32(row["is_NVR"]) == 1) && (!bIsDirectCH))
                                    v.InitDeviceCmd(i, string.Format("device=SLAVE&channel={0}", iCH.ToString()));
                                else
                                    v.InitDeviceCmd(i, string.Format("device=MASTER"));
                            }
                            catch (Exception e)
                            {
                                Debug.WriteLine(e.Message);
                                Debug.WriteLine(e.Source);
                                Debug.WriteLine(e.StackTrace);
                            }
                        }
                    }
                    else
                    {
                        strDevId = "0";
                    }
                }
                catch (ArgumentException ae)
                {
                    Debug.WriteLine(ae.Message);
                    Debug.WriteLine(ae.Source);
                }
                finally
                {
                    // The key is add-in index and channel, e.g. "2_5", and the value is the device
                    // id, or "0" when not played. Hashtable.Add throws on a repeated key. The
                    // table is cleared at the start of each DoParaPlayThread run; it is synchronized
                    // because the cell workers add to it at once.
                    htPlayDevice.Add(iCtrl.ToString() + "_" + i.ToString(), strDevId);
                    // Counts every row handled by all workers, played or not.
                    iChannels++;
                }
            }
        }

        /// <summary>
        /// Load runs on the UI thread, so UIThreadWork calls the delegate directly. The preparation
        /// delegate queued by the pool thread runs later.
        /// </summary>
        private void LiveMonitor_Load(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoPrepareMixedAddIns));

            UIThreadWork(this, () =>
            {
                WaitWindow.Show(ProgressWorkerMethod);
            } );
        }

        // using wait window
        private void ProgressWorkerMethod(Object sender, WaitWindowEventArgs e)
        {
            // Set the message on the wait window
            e.Window.Message = string.Format("{0}", "Preparing Live Layout, please wait..");

            // Polls at most 500 times at 100 ms, about 50 seconds, and ends as soon as bIsPrepare
            // is set.
            int iDelay = 500;
            do
            {
                iDelay--;
                Thread.Sleep(100);
            } while ((!bIsPrepare) && (iDelay > 0));
        }

        /// <summary>
        /// Each shutdown is tried separately, so one failure is logged and the remaining processes
        /// are still shut down.
        /// </summary>
        private void LiveMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            for (int i = 0; i < addInProc.Count; i++)
            {
                try
                {
                    addInProc[i].Shutdown();
                }
                catch (Exception ae)
                {
                    Debug.WriteLine(ae.Message);
                }
            }
        }

        /// <summary>
        /// Set on the UI thread after the add-ins are built, or when none are found, and read by
        /// the wait window's polling loop.
        /// </summary>
        private bool bIsPrepare = false;
        /// <summary>
        /// iCurrentPlayChannels is shared by all the cell workers and is compared with iPlayLimit_.
        /// </summary>
        private int iChannels = 0, iCurrentPlayChannels = 0;
    }
}
