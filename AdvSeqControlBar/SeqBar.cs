/*
 * Shows a borderless bar along the bottom of one monitor, with one button per block of a layout
 * read from the nvr_setting table, and starts a separate AdvSeqBlockView process per block, sized
 * to fill the area above the bar. On load it starts the viewers, waits for their windows and shows
 * block 0. A one-second timer then cycles through the blocks, each staying for its configured
 * number of seconds, and clicking a button jumps to that block. Index i means the same block in
 * the split arrays, the button list and the process list. Closing the bar asks every viewer to
 * close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AdvSeqControlBar
{
    public partial class SeqBar : Form
    {
        /// <summary>
        /// SystemParametersInfo, SetForegroundWindow and ShowWindowAsync are declared here; among
        /// these imports, BringWindowToTop is the only one called in this class.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, uint pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("user32.dll")]
        public static extern int BringWindowToTop(IntPtr hwnd);


        const int WS_SHOWNORMAL = 1;
        const int WS_HIDE = 0;

        string strUserId_ = "";
        string strLayoutId_ = "";

        DataAccessLibrary.MySQL_DataAccess da = new DataAccessLibrary.MySQL_DataAccess();

        /// <summary>
        /// Parallel arrays split from comma-separated columns of one nvr_setting row, so entry i of
        /// each belongs to block i. They keep null when no row matches the layout id.
        /// </summary>
        string[] arrBlockPath = null;
        string[] arrBlockName = null;
        string[] arrBlockDuration = null;

        int iScreenId = 0;

        /// <summary>
        /// Filled in start order by DoStartBlockLiveProcess, so the viewer for block i sits at
        /// index i, matching the button at the same index in lstBtnBlock.
        /// </summary>
        List<Process> lstSeqBlock = new List<Process>();
        List<Button> lstBtnBlock = new List<Button>();

        Timer tSequence = null;
        int iTicks = 0;
        /// <summary>
        /// Index of the next block to show; it starts at 1 because Load already shows block 0.
        /// </summary>
        int iCurrentBlock = 1;

        public SeqBar(string[] arr)
        {
            InitializeComponent();

            // Arguments are read as screen index, layout id, user id; with no arguments the
            // defaults above are used.
            if (arr.Length > 0)
            {
                this.iScreenId = Convert.ToInt32(arr[0]);
                this.strLayoutId_ = arr[1];
                this.strUserId_ = arr[2];
      }

            PrepareLayoutInfo();
            SetupGUI();
        }

        private void DoGetBarScreenCorrectLocation()
        {
            // iScreenId indexes Screen.AllScreens directly, so it must be below the monitor count.
            Int32 iScreenHeight = Screen.AllScreens[iScreenId].WorkingArea.Height;
            Int32 iScreenWidth = Screen.AllScreens[iScreenId].WorkingArea.Width;
            Int32 iScreenPosX = Screen.AllScreens[iScreenId].WorkingArea.X;
            Int32 iScreenPosY = Screen.AllScreens[iScreenId].WorkingArea.Y;

            // For a working area at Y = 0 with height 1040, the 35-pixel bar is placed at y = 1005
            // and spans the full width.
            this.Location = new Point(iScreenPosX, iScreenPosY + iScreenHeight - 35);
            this.Size = new Size(iScreenWidth, 35);
            Debug.WriteLine(String.Format("Sequence Bar location: x = {0}, y = {1}", this.Location.X, this.Location.Y));

        }

        private string DoGetViewScreenCorrectLocation()
        {
            string strLocation = "";

            Int32 iScreenHeight = Screen.AllScreens[iScreenId].WorkingArea.Height;
            Int32 iScreenWidth = Screen.AllScreens[iScreenId].WorkingArea.Width;
            Int32 iScreenPosX = Screen.AllScreens[iScreenId].WorkingArea.X;
            Int32 iScreenPosY = Screen.AllScreens[iScreenId].WorkingArea.Y;

            Int32 iSubViewWidth = iScreenWidth;
            Int32 iSubViewHeight = iScreenHeight - 35;
            // For a 1920 by 1040 working area at the origin this yields "0,0,1920,1005". The
            // string has no spaces, so DoStartBlockLiveProcess keeps it as one argument.
            strLocation = String.Format("{0},{1},{2},{3}", iScreenPosX.ToString(), iScreenPosY.ToString(), iSubViewWidth.ToString(), iSubViewHeight.ToString());
            Debug.WriteLine(String.Format("Sequence Screen Info: {0}", strLocation));

            return strLocation;
        }

        private void PrepareLayoutInfo()
        {
            // Backslashes and single quotes in the layout id are doubled before it is placed
            // inside the quoted literal.
            string sqlGetLayout = String.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'", strLayoutId_.Replace("\\", "\\\\").Replace("'", "''"));
            DataTable dt = da.GetInfoData(sqlGetLayout).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                arrBlockPath = dr["play_path"].ToString().Split(',');
                arrBlockName = dr["block_name"].ToString().Split(',');
                arrBlockDuration = dr["block_duration"].ToString().Split(',');
            }

        }

        private void SetupGUI()
        {
            SuspendLayout();
            tlpBar.Controls.Remove(tlpTab);
            // The designer's six-column panel is replaced by one sized from the data: four paths
            // give four columns of 25 percent each.
            tlpTab = new TableLayoutPanel();
            tlpTab.ColumnCount = arrBlockPath.Length;
            for (int i = 0; i < tlpTab.ColumnCount; i++)
                tlpTab.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f / (float)tlpTab.ColumnCount));

            tlpTab.Dock = DockStyle.Fill;
            tlpTab.Location = new Point(0, 0);
            tlpTab.Margin = new Padding(0);
            tlpTab.Name = "tlpTab";
            tlpTab.RowCount = 1;
            tlpTab.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));

            for (int i = 0; i < arrBlockName.Length; i++)
            {
                Button btnBlock = new Button();
                btnBlock.BackColor = System.Drawing.Color.Gainsboro;
                btnBlock.Dock = System.Windows.Forms.DockStyle.Fill;
                btnBlock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                btnBlock.ForeColor = Color.RoyalBlue;
                btnBlock.Location = new System.Drawing.Point(3, 3);
                // The button's Name holds its block index, which btnBlock_Click turns back into
                // the index to play.
                btnBlock.Name = i.ToString();
                btnBlock.Text = arrBlockName[i];
                btnBlock.UseVisualStyleBackColor = false;
                btnBlock.Click += new EventHandler(btnBlock_Click);
                tlpTab.Controls.Add(btnBlock, i, 0);
                lstBtnBlock.Add(btnBlock);
            }

            tlpBar.Controls.Add(tlpTab, 0, 0);

            DoGetBarScreenCorrectLocation();
            ResumeLayout(false);
        }

        private void DoPrepareBlockView()
        {
            for (int i = 0; i < arrBlockName.Length; i++)
            {
                // Each viewer gets the user id, layout id, its block index, the shared view
                // rectangle and "False". Because DoStartBlockLiveProcess splits on spaces, an id
                // containing a space becomes two arguments.
                DoStartBlockLiveProcess("AdvSeqBlockView", iScreenId, String.Format("{0} {1} {2} {3} {4}", strUserId_, strLayoutId_, i, DoGetViewScreenCorrectLocation(), false.ToString()));
            }
        }

        private void DoStartBlockLiveProcess(String strProcessName, int iScreen, String strArgs)
        {
            Process p = new Process();
            p.StartInfo.FileName = String.Format("{0}.exe", strProcessName);
            string strTmpArgs = iScreen.ToString();

            if (strArgs != "")
            {
                // Every argument is wrapped in double quotes: screen 1 with "u1 L2 0 0,0,1920,1005
                // False" becomes "1" "u1" "L2" "0" "0,0,1920,1005" "False" with a trailing space.
                // With empty strArgs only the bare screen number is passed.
                strTmpArgs = String.Format("\"{0}\" ", iScreen.ToString());

                string[] arrArgs = strArgs.Split(' ');
                for (int j = 0; j < arrArgs.Length; j++)
                    strTmpArgs += String.Format("\"{0}\" ", arrArgs[j]);

            }

            p.StartInfo.Arguments = strTmpArgs;

            p.Start();

            lstSeqBlock.Add(p);
        }

        void btnBlock_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            DoPlayTargetBlock(Convert.ToInt32(btn.Name));
        }

        private void DoPlayTargetBlock(int iBlockNum)
        {
            // All buttons are reset first, so only the chosen one stays highlighted.
            for (int i = 0; i < lstBtnBlock.Count; i++)
            {
                lstBtnBlock[i].BackColor = System.Drawing.Color.Gainsboro;
                lstBtnBlock[i].ForeColor = Color.RoyalBlue;
            }

            lstBtnBlock[iBlockNum].ForeColor = System.Drawing.Color.White;
            lstBtnBlock[iBlockNum].BackColor = System.Drawing.Color.DarkGray;
            // Needs a non-zero window handle, which is why Load waits in DoCheckProcessIsReady
            // first. A viewer that has exited has no window, and reading its handle throws.
            if (!lstSeqBlock[iBlockNum].HasExited)
                BringWindowToTop(lstSeqBlock[iBlockNum].MainWindowHandle);
        }

        private void DoSetDefaultBlockLiveProcess()
        {
            DoPlayTargetBlock(0);
        }

        /// <summary>
        /// Runs on the UI thread inside Load, so the form stays blocked while these loops sleep.
        /// </summary>
        private void DoCheckProcessIsReady()
        {
            try
            { 
                int iCheckBlockCount = 0;
                do
                {
                    // The do loop always sleeps at least once. Since DoPrepareBlockView starts
                    // every viewer before this runs, the count usually matches after the first 500
                    // ms; otherwise it gives up after 10 tries.
                    System.Threading.Thread.Sleep(500);
                    iCheckBlockCount++;
                } while (lstSeqBlock.Count != arrBlockName.Length && iCheckBlockCount < 10);


                bool isReady = false;
                int iCheckReadyCount = 0;
                // Polls every 200 ms, at most 50 times (10 s), until every viewer still running
                // has a main window.
                do
                {
                    isReady = true;
                    System.Threading.Thread.Sleep(200);

                    for (int i = 0; i < lstSeqBlock.Count; i++)
                    {
                        // Refresh discards the Process object's cached information, so
                        // MainWindowHandle is read again on each pass.
                        lstSeqBlock[i].Refresh();
                        if (!lstSeqBlock[i].HasExited && lstSeqBlock[i].MainWindowHandle == IntPtr.Zero)
                        {
                            isReady = false;
                            break;
                        }
                    }

                } while (!isReady && ++iCheckReadyCount < 50);
            }
            catch (Exception ex)
            {
                // Failures are only logged and Load carries on to show block 0.
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                Debug.WriteLine(ex.Source);
            }
        }

        private void SeqBar_Load(object sender, EventArgs e)
        {
            // The order matters: viewers must exist and have windows before block 0 is brought to
            // the top, and the timer starts last.
            DoPrepareBlockView();
            DoCheckProcessIsReady();
            DoSetDefaultBlockLiveProcess();

            tSequence = new Timer();
            tSequence.Interval = 1000;
            tSequence.Tick += new EventHandler(tSequence_Tick);
            tSequence.Start();
        }

        void tSequence_Tick(object sender, EventArgs e)
        {
            // After the last block has been shown, iCurrentBlock wraps to 0, and the duration
            // checked is that of the last block.
            if (iCurrentBlock == lstSeqBlock.Count)
                iCurrentBlock = 0;

            // Durations are whole seconds, one tick per 1000 ms. The shown block, the one before
            // iCurrentBlock, stays for its own entry. A non-numeric entry throws FormatException
            // on the tick.
            if (iTicks >= Convert.ToInt32(arrBlockDuration[iCurrentBlock == 0 ? lstSeqBlock.Count - 1 : iCurrentBlock - 1]))
            {
                // The reset is followed by iTicks++ in the same tick, so later blocks stay exactly
                // their duration. Block 0's first showing starts from 0 and gets one extra tick:
                // with "5,10,3", block 1 appears on tick 6, block 2 on tick 16 and block 0 again
                // on tick 19.
                iTicks = 0;
                DoPlayTargetBlock(iCurrentBlock);
                iCurrentBlock++;
            }

            iTicks++;
        }

        private void SeqBar_FormClosing(object sender, FormClosingEventArgs e)
        {
            for (int i = 0; i < lstSeqBlock.Count; i++)
            {
                try
                {
                    // CloseMainWindow asks each viewer to close its window, then Close releases
                    // this object's resources for the process. Each viewer has its own try, so a
                    // failure on one still lets the rest be closed.
                    lstSeqBlock[i].CloseMainWindow();
                    lstSeqBlock[i].Close();
                }
                catch(Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
        }

    }
}
