/*
 * Runs a borderless bar of buttons that cycles through a sequence of blocks, each block shown by a
 * separate AdvSeqBlockView process. The constructor reads the screen, layout and user ids from its
 * arguments, loads block paths, names and durations from one settings row, and builds one button
 * per block. On load it starts viewers for blocks 0 and 1, waits for their windows, gives block 0
 * the view rectangle and starts a one-second timer. Each switch, by timer or by button, closes the
 * running viewers, starts the chosen block and the one after it, and sizes the chosen viewer's
 * window to the view. Closing the form kills any viewers still held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DataAccessLibrary;

namespace AdvSeqControlBarPage
{
    public class SeqBarPage : Form
    {
        #region USER32
        private const int WS_SHOWNORMAL = 1;
        private const int WS_HIDE = 0;
        /// <summary>
        /// Value of the SetWindowPos flag that shows the window; no no-move or no-size flag is
        /// passed with it, so every call also applies the given position and size.
        /// </summary>
        private const int SHOWWINDOW = 0x0040;
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_TOP = new IntPtr(0);
        [DllImport("user32.dll")]
        public static extern Boolean SystemParametersInfo(UInt32 uiAction, UInt32 uiParam, UInt32 pvParam, UInt32 fWinIni);
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int BringWindowToTop(IntPtr hwnd);
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X,int Y, int cx, int cy, int uFlags);
        #endregion

        #region Variables
        /// <summary>
        /// Ids from the constructor arguments; both are passed to every viewer, and the layout id
        /// also selects the settings row.
        /// </summary>
        string strUserId_ = "";
        string strLayoutId_ = "";
        MySQL_DataAccess da = new MySQL_DataAccess();

        /// <summary>
        /// Parallel lists split on commas from one settings row, where entry i of each describes
        /// block i. Names set the button count and the wrap point of the cycle, paths set the
        /// column count, and durations set the wait per block.
        /// </summary>
        string[] arrBlockPath = null;
        string[] arrBlockName = null;
        string[] arrBlockDuration = null;

        /// <summary>
        /// Sent as the first argument to every viewer; stays 0 when the constructor gets an empty
        /// array.
        /// </summary>
        int iScreenId = 0;

        private TableLayoutPanel tlpBar;

        /// <summary>
        /// View rectangle, rewritten by each DoGetViewScreenCorrectLocation call and read whenever
        /// a viewer window is placed.
        /// </summary>
        int iViewHeight = 0;
        int iViewWidth = 0;
        int iViewX = 0;
        int iViewY = 0;

        /// <summary>
        /// Buttons in block order, so a list index equals the block index stored in that button's
        /// Name.
        /// </summary>
        List<Button> lstBtnBlock = new List<Button>();

        /// <summary>
        /// Maps a block index to its running viewer Process. It holds at most the shown block and
        /// the next one, and every switch empties it before restarting them.
        /// </summary>
        Hashtable htSeqBlock = new Hashtable();

        private TableLayoutPanel tlpTab;

        System.Windows.Forms.Timer tSequence = null;
        int iTicks = 0;
        /// <summary>
        /// iTicks counts seconds since the last switch; iCurrentBlock is the block to switch to
        /// next, starting at 1 because block 0 is shown at load.
        /// </summary>
        int iCurrentBlock = 1;

        private System.ComponentModel.IContainer components = null;
        #endregion

        public SeqBarPage(string[] arr)
        {
            InitializeComponent();

            // arr[0] to arr[2] are read together, so a non-empty array needs at least three items;
            // with an empty array the ids keep their defaults.
            if (arr.Length > 0)
            {
                iScreenId = Convert.ToInt32(arr[0]);

                strLayoutId_ = arr[1];

                strUserId_ = arr[2];
            }

            // SetupGUI sizes the bar from the arrays PrepareLayoutInfo fills, so the layout must
            // be loaded first.
            PrepareLayoutInfo();

            SetupGUI();
        }

        private void DoGetBarScreenCorrectLocation()
        {
            int layoutHeight = 500;
            int layoutWidth = 700;

            // Worked numbers: the bar is 700 x 35 at (700, 765), and 765 = 300 + 465, the bottom
            // edge of the view rectangle from DoGetViewScreenCorrectLocation, so the bar sits
            // right under the view.
            this.Size = new Size(layoutWidth, 35);

            this.Location = new Point(700, layoutHeight + 300 - 35);

            Debug.WriteLine(string.Format("Sequence Bar location: x = {0}, y = {1}", this.Location.X, this.Location.Y));
        }

        private string DoGetViewScreenCorrectLocation()
        {
            string strRet = "";

            int layoutHeight = 500;
            int layoutWidth = 700;

            int iScreenX = 700;
            int iScreenY = 300;
            int iScreenW = layoutWidth;
            // The view height leaves 35 pixels for the bar. The result here is "700,300,700,465",
            // which stays one viewer argument because DoStartBlockLiveProcess splits only on
            // spaces.
            int iScreenH = layoutHeight - 35;

            strRet = string.Format("{0},{1},{2},{3}", iScreenX.ToString(), iScreenY.ToString(), iScreenW.ToString(), iScreenH.ToString());
            // DoPlayTargetBlock places the shown viewer on the same rectangle.
            iViewX = iScreenX;
            iViewY = iScreenY;
            iViewWidth = iScreenW;
            iViewHeight = iScreenH;

            Debug.WriteLine(string.Format("Sequence Screen Info: {0}", strRet));

            return strRet;
        }

        #region Prepare Layout Info
        private void PrepareLayoutInfo()
        {
            // Backslashes and single quotes are doubled so the id stays inside the quoted literal
            // of the query; a null id becomes empty.
            string strSafeLayoutId = (strLayoutId_ ?? "").Replace("\\", "\\\\").Replace("'", "''");

            string strSQL = string.Format("SELECT * FROM nvr_setting WHERE nvr_id = '{0}'", strSafeLayoutId);

            DataTable dt = da.GetInfoData(strSQL).Tables[0];

            // Only the first matching row is read; with no row the three arrays stay null.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                arrBlockPath = dr["play_path"].ToString().Split(',');

                arrBlockName = dr["block_name"].ToString().Split(',');

                arrBlockDuration = dr["block_duration"].ToString().Split(',');
            }
        }
        #endregion

        #region Setup GUI
        private void SetupGUI()
        {
            this.SuspendLayout();

            // The designer-built tab panel is replaced by one sized to the loaded blocks.
            this.tlpBar.Controls.Remove(tlpTab);

            tlpTab = new TableLayoutPanel();

            // One equal column per path entry: 4 paths give four 25% columns.
            tlpTab.ColumnCount = arrBlockPath.Length;

            for (int i = 0; i < tlpTab.ColumnCount; i++)
                tlpTab.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F / tlpTab.ColumnCount));

            tlpTab.Dock = DockStyle.Fill;
            tlpTab.Location = new Point(0, 0);
            tlpTab.Margin = new Padding(0, 0, 0, 0);
            tlpTab.Name = "tlpTab";
            tlpTab.RowCount = 1;
            tlpTab.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            for (int i = 0; i < arrBlockName.Length; i++)
            {
                Button button = new Button();
                button.BackColor = System.Drawing.Color.Gainsboro;
                button.Dock = System.Windows.Forms.DockStyle.Fill;
                button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                button.ForeColor = System.Drawing.Color.RoyalBlue;
                button.Location = new System.Drawing.Point(3, 3);
                // btnBlock_Click parses this index back from Name to pick the block.
                button.Name = i.ToString();
                button.Text = arrBlockName[i];
                button.UseVisualStyleBackColor = false;
                button.Click += new EventHandler(btnBlock_Click);

                tlpTab.Controls.Add(button, i, 0);

                lstBtnBlock.Add(button);
            }

            this.tlpBar.Controls.Add(tlpTab, 0, 0);

            DoGetBarScreenCorrectLocation();

            this.ResumeLayout(false);
        }

        private void DoPrepareBlockView()
        {
            // Starts blocks 0 and 1, the same pair of shown block and successor that
            // DoStartTargetProcess keeps running.
            for (int i = 0; i < 2; i++)
            {
                DoStartBlockLiveProcess(i, "AdvSeqBlockView", iScreenId, string.Format("{0} {1} {2} {3} {4}", this.strUserId_, strLayoutId_, i, DoGetViewScreenCorrectLocation(), false.ToString()));
            }
        }

        private void DoStartBlockLiveProcess(int iIndexProcess, string strProcessName, int iScreen, string strArgs)
        {
            // Prepare the process to run
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = string.Format("{0}.exe", strProcessName);

            // Without extra arguments only the screen id is passed, unquoted. Otherwise every part
            // is quoted and followed by a space: screen 1 with args u L 0 700,300,700,465 False
            // gives each of the six values in its own quotes, ending with a space.
            string strNewArgs = iScreen.ToString();

            if (strArgs != "")
            {
                strNewArgs = string.Format("{0}{1}{0} ", "\"", iScreen.ToString());

                string[] arrArgs = strArgs.Split(' ');

                for(int i = 0; i < arrArgs.Length; i++)
                {
                    strNewArgs += string.Format("{0}{1}{0} ", "\"", arrArgs[i]);
                }
            }

            startInfo.Arguments = strNewArgs;

            Process proc = new Process();
            proc.StartInfo = startInfo;
            proc.Start();
            // A viewer has its main window once it waits for input, so it can be placed at once.
            proc.WaitForInputIdle(10000);

            Debug.WriteLine("indexprocess: " + iIndexProcess);

            // Storing by index replaces any earlier entry for that block without closing its
            // process.
            htSeqBlock[iIndexProcess] = proc;
        }

        private void btnBlock_Click(object sender, EventArgs e)
        {
            DoStartTargetProcess(Convert.ToInt32(((Button)sender).Name));
        }

        private void DoPlayTargetBlock(int iBlockNum, int width, int height)
        {
            // Every button is reset before the chosen one is highlighted, so only one looks
            // selected.
            for (int i = 0; i < lstBtnBlock.Count; i++)
            {
                lstBtnBlock[i].BackColor = Color.Gainsboro;
                lstBtnBlock[i].ForeColor = Color.RoyalBlue;
            }

            lstBtnBlock[iBlockNum].ForeColor = Color.White;
            lstBtnBlock[iBlockNum].BackColor = Color.DarkGray;

            // The block must already have a viewer in the map, started just before by
            // DoStartTargetProcess or DoPrepareBlockView.
            Process proc = (Process)htSeqBlock[iBlockNum];

            // Passing the bar's handle as the insert-after window puts the viewer directly below
            // the bar in Z order. SHOWWINDOW also makes it visible. A viewer that has exited has no
            // window, and reading its handle throws.
            if (!proc.HasExited)
                SetWindowPos(proc.MainWindowHandle, this.Handle, iViewX, iViewY, width, height, SHOWWINDOW);
        }

        private void DoStartTargetProcess(int iBlockNum)
        {
            // With three blocks, choosing block 2 gives a following block of 0. With a single
            // block both indexes are 0, so the second start is skipped because that key was just
            // added.
            int iValIndex = iBlockNum;
            int iValIndexAux = iBlockNum + 1;

            // The index after the last block wraps to 0, so the block after the last is the first.
            if (iValIndexAux == arrBlockName.Length)
                iValIndexAux = 0;

            // CloseMainWindow asks each viewer to close its window, then Close releases this
            // Process object without waiting for the viewer to exit. A failure for one viewer is
            // logged and the remaining viewers are still closed.
            foreach (DictionaryEntry de in htSeqBlock)
            {
                try
                {
                    ((Process)de.Value).CloseMainWindow();
                    ((Process)de.Value).Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Close process exception: " + ex.Message);
                }
            }

            // After clearing, the ContainsKey checks below see only viewers started in this call.
            htSeqBlock.Clear();

            if (!htSeqBlock.ContainsKey(iValIndex))
            {
                DoStartBlockLiveProcess(iValIndex, "AdvSeqBlockView", iScreenId, string.Format("{0} {1} {2} {3} {4}", this.strUserId_, strLayoutId_, iValIndex, DoGetViewScreenCorrectLocation(), false.ToString()));
                DoPlayTargetBlock(iValIndex, iViewWidth, iViewHeight);
            }

            // The following block is started too, so two viewers run after every switch. Its
            // viewer is kept at 0 x 0 until its turn.
            if (!htSeqBlock.ContainsKey(iValIndexAux))
            {
                DoStartBlockLiveProcess(iValIndexAux, "AdvSeqBlockView", iScreenId, string.Format("{0} {1} {2} {3} {4}", this.strUserId_, strLayoutId_, iValIndexAux, DoGetViewScreenCorrectLocation(), false.ToString()));
                SetWindowPos(((Process)htSeqBlock[iValIndexAux]).MainWindowHandle, this.Handle, iViewX, iViewY, 0, 0, SHOWWINDOW);
            }
        }

        private void DoSetDefaultBlockLiveProcess()
        {
            // Block 0 gets the full view rectangle that DoPrepareBlockView computed.
            DoPlayTargetBlock(0, iViewWidth, iViewHeight);
        }

        private void DoCheckProcessIsReady()
        {
            try
            {
                // First waits in 500 ms steps until the map holds one viewer per block name,
                // giving up after ten steps (5 s). DoPrepareBlockView adds two viewers, so the
                // early exit happens only when there are two blocks.
                int icounter = 0;

                do
                {
                    Thread.Sleep(500);
                    icounter += 1;
                }
                while (htSeqBlock.Count != arrBlockName.Length && icounter < 10);

                bool blnIsReady = false;
                int iReadyCounter = 0;

                // Polls every 200 ms, at most 50 times (10 s), until viewers 0 and 1 both report a
                // main window or have exited. Refresh is needed because Process caches
                // MainWindowHandle. This runs on the UI thread, so the bar does not respond
                // meanwhile. Any exception ends the wait and is only written to debug output.
                do
                {
                    blnIsReady = true;

                    Thread.Sleep(200);

                    for (int i = 0; i < 2; i++)
                    {
                        ((Process)htSeqBlock[i]).Refresh();

                        if (!((Process)htSeqBlock[i]).HasExited && ((Process)htSeqBlock[i]).MainWindowHandle.Equals(IntPtr.Zero))
                        {
                            blnIsReady = false;
                            break;
                        }
                    }
                }
                while (!blnIsReady && ++iReadyCounter < 50);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                Debug.WriteLine(ex.Source);
            }
        }

        #endregion

        #region Event
        private void SeqBarPage_Load(object sender, EventArgs e)
        {
            // Order matters: viewers must exist before DoCheckProcessIsReady polls them, and their
            // windows must exist before block 0 is placed. The timer starts only after that.
            DoPrepareBlockView();

            DoCheckProcessIsReady();

            DoSetDefaultBlockLiveProcess();

            // sequence mode
            tSequence = new System.Windows.Forms.Timer();
            // This timer ticks on the UI thread, so a timed switch never runs at the same time as
            // a button click.
            tSequence.Interval = 1000;
            tSequence.Tick += new EventHandler(tSequence_Tick);
            tSequence.Start();
        }

        private void tSequence_Tick(object sender, EventArgs e)
        {
            // Wraps after the last block, so the cycle covers every block.
            if (iCurrentBlock == arrBlockName.Length)
            {
                iCurrentBlock = 0;
            }

            // Ticks are seconds because the timer interval is 1000 ms. The wait before switching
            // to a block comes from the shown block's entry, the one before iCurrentBlock:
            // durations "10,20" show block 1 after about 10 ticks. Each entry must parse as an
            // integer.
            if (iTicks >= Convert.ToInt32(arrBlockDuration[iCurrentBlock == 0 ? arrBlockName.Length - 1 : iCurrentBlock - 1]))
            {
                iTicks = 0;
                // The block is shown first, then iCurrentBlock moves on, so the next wait uses the
                // duration of the block just shown.
                DoStartTargetProcess(iCurrentBlock);
                iCurrentBlock++;
            }

            // Counting after the check means the first tick after a switch already counts as one
            // second.
            iTicks++;
        }

        private void SeqBarPage_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Kill ends each viewer still in the map; a viewer that cannot be killed is only
            // logged, and the rest are still tried.
            foreach (DictionaryEntry de in htSeqBlock)
            {
                try
                {
                    ((Process)de.Value).Kill();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Close process exception: " + ex.Message);
                }
            }

            htSeqBlock.Clear();
        }
        #endregion



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; viewers are ended in
            // SeqBarPage_FormClosing.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpBar = new System.Windows.Forms.TableLayoutPanel();
            this.tlpTab = new System.Windows.Forms.TableLayoutPanel();
            this.tlpBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpBar
            // 
            this.tlpBar.ColumnCount = 2;
            this.tlpBar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpBar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpBar.Controls.Add(this.tlpTab, 0, 0);
            this.tlpBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpBar.Location = new System.Drawing.Point(0, 0);
            this.tlpBar.Margin = new System.Windows.Forms.Padding(0);
            this.tlpBar.Name = "tlpBar";
            this.tlpBar.RowCount = 1;
            this.tlpBar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpBar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpBar.Size = new System.Drawing.Size(951, 38);
            this.tlpBar.TabIndex = 0;
            // 
            // tlpTab
            // 
            this.tlpTab.ColumnCount = 6;
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.665F));
            this.tlpTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.675F));
            this.tlpTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpTab.Location = new System.Drawing.Point(0, 0);
            this.tlpTab.Margin = new System.Windows.Forms.Padding(0);
            this.tlpTab.Name = "tlpTab";
            this.tlpTab.RowCount = 1;
            this.tlpTab.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpTab.Size = new System.Drawing.Size(475, 38);
            this.tlpTab.TabIndex = 0;
            // 
            // SeqBarPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(951, 38);
            this.Controls.Add(this.tlpBar);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SeqBarPage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SeqBarPage_FormClosing);
            this.Load += new System.EventHandler(this.SeqBarPage_Load);
            this.tlpBar.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
