/*
 * Tests SequenceBarPage, the window of AdvSeqControlBarPage: the decoders it sets up per camera,
 * pages that turn by block duration, the snapshot key, the frame for a hovered device, the picture
 * shown when a camera has too many users, window placement and a layout that has no cameras. Every
 * public fact only calls InChild with the name of a private static twin ending in an underscore.
 * Main of this assembly then runs that twin by name in a mono child process, and the child's exit
 * code and output decide the fact. Inside the child, Run hosts the form on its own STA thread. The
 * helpers read private fields by reflection, marshal reads onto the form's thread with Invoke, and
 * compare the decoders' recorded calls as strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AdvSeqControlBarPage;
using AxVideoDecoderLib;
using TalraLix;
using Xunit;

/// <summary>
/// SequenceBarPage as AdvSeqControlBarPage.exe runs it: under Application.Run on its own thread,
/// read and driven through Invoke. It reads Language.inc beside the running program, so each
/// check runs in a child process of this assembly (Main), started from bin/.
/// </summary>
public class SequenceBarPageTests : IClassFixture<Seed>
{
    /// <summary>
    /// Starts "mono &lt;this exe&gt; &lt;check name&gt;" with bin/ as the working directory, which
    /// is where the form looks for Language.inc.
    /// </summary>
    private static void InChild(string strCheck)
    {
        // The runner may load this assembly from a shadow copy; the exe sits beside its references.
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdvSeqControlBar.Tests.exe") + "\" " + strCheck);
        psi.WorkingDirectory = Seed.BinDir;
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (Process p = Process.Start(psi))
        {
            // A hung child is killed, so the run ends and the fixture still cleans up.
            Task<string> tOut = p.StandardOutput.ReadToEndAsync();
            bool bExited = p.WaitForExit(60000);
            if (!bExited)
                p.Kill();
            Assert.True(bExited);
            // On failure, the assertion message is the child's output, which holds the inner
            // exception that Main printed.
            Assert.True(p.ExitCode == 0, tOut.Result);
        }
    }

    /// <summary>
    /// arr[0] must name a private static method of this class taking no arguments; it returns 0
    /// when that method returns and 1 when it throws. A missing or unknown name is not caught by
    /// this handler and escapes Main.
    /// </summary>
    public static int Main(string[] arr)
    {
        try
        {
            typeof(SequenceBarPageTests).GetMethod(arr[0], BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return 0;
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine(ex.InnerException);
            return 1;
        }
    }

    private static object Field(object obj, string strName)
    {
        // Looks the field up on the object's runtime type, so only fields declared on that type
        // are found. It does not marshal the read, so callers that read form state wrap it in Ui.
        return obj.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
    }

    /// <summary>
    /// Control.Invoke runs code on the thread that owns the control and waits for its result. Code
    /// with nothing to return returns 0 to fit Func&lt;T&gt;, as the too-many-users check does.
    /// </summary>
    private static T Ui<T>(Control ctl, Func<T> code)
    {
        return (T)ctl.Invoke(code);
    }

    /// <summary>
    /// The decoders of one page, once it has been opened.
    /// </summary>
    private static List<ChannelVDPlay> Page(SequenceBarPage form, int iTab)
    {
        // arrListVDChannelPlayTab holds one list per tab, and an entry stays null until that page
        // is opened; once a page closes, the list remains but its entries' DVObj become null.
        return Ui(form, () => ((List<ChannelVDPlay>[])Field(form, "arrListVDChannelPlayTab"))[iTab]);
    }

    private static string[] Calls(AxVideoDecoderObj vd)
    {
        // The copy is taken under a lock on the list itself, so the test gets a snapshot it can
        // enumerate while the form keeps running.
        lock (vd.Calls)
            return vd.Calls.ToArray();
    }

    private static bool WaitFor(Func<bool> done, int iSeconds)
    {
        // Polls every 100 ms, at most iSeconds * 10 times (8 seconds gives 80 sleeps), then asks
        // once more; a condition already true at the start returns at once.
        for (int i = 0; i < iSeconds * 10 && !done(); i++)
            Thread.Sleep(100);
        return done();
    }

    private static void Run(string[] arr, Action<SequenceBarPage> check)
    {
        SequenceBarPage form = null;
        Exception error = null;
        ManualResetEventSlim shown = new ManualResetEventSlim();
        // WinForms needs an STA thread with its own message loop, so the form runs on a dedicated
        // thread and the checks run on the caller's.
        Thread t = new Thread(() =>
        {
            try
            {
                form = new SequenceBarPage(arr);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            }
            catch (Exception ex)
            {
                error = ex;
                // Also sets shown, so that a constructor that throws fails at once through the
                // Assert.Null below instead of waiting the full 20 seconds.
                shown.Set();
            }
        });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        Assert.True(shown.Wait(20000));
        Assert.Null(error);
        try
        {
            check(form);
        }
        finally
        {
            // Closing through Invoke ends Application.Run, so the thread can finish within the
            // 10-second join, even after a failed check.
            form.Invoke((MethodInvoker)form.Close);
            Assert.True(t.Join(10000));
        }
        // Checked again because an exception raised while the form ran or closed is stored only
        // after the first check.
        Assert.Null(error);
    }

    [Fact]
    public void Decoders_AreSetUpAndOpenedPerCamera_WithTheConfiguredTransportAndCoverProbe() { InChild(nameof(Decoders_AreSetUpAndOpenedPerCamera_WithTheConfiguredTransportAndCoverProbe_)); }

    private static void Decoders_AreSetUpAndOpenedPerCamera_WithTheConfiguredTransportAndCoverProbe_()
    {
        Run(new[] { "0", "9550", "9590" }, form =>
        {
            // Page 0 of layout 9550 takes the first four mapped devices, 9501 to 9504, which fill
            // block 0's 4 cells; the keys keep the page's order.
            Dictionary<string, string[]> dictCalls = Page(form, 0).ToDictionary(c => c.strDeviceId, c => Calls(c.DVObj));
            Assert.Equal(new[] { "9501", "9502", "9503", "9504" }, dictCalls.Keys);
            // The last call on the NVR is the open, with SourcePort 1 and admin/pw, so every setup
            // call comes before the open.
            Assert.Equal("get_LiveOpen(0,127.0.0.1,1,admin,pw)", dictCalls["9501"].Last());
            Assert.Equal("get_LiveOpen(0,127.0.0.1,4,u3,p3)", dictCalls["9504"].Last());
            // With device_channels 4, the NVR titles channels 0 to 3 as "Name: NVR_1" to "Name:
            // NVR_4".
            for (int i = 1; i <= 4; i++)
                Assert.Contains("get_SetChannelTitle(" + (i - 1) + ",Name: NVR_" + i + ")", dictCalls["9501"]);
            Assert.Contains("get_SetTransferMethod(0,TCP)", dictCalls["9502"]);
            // The multicast camera keeps the configured MULTICAST after TCP cameras were opened.
            Assert.Contains("get_SetTransferMethod(0,MULTICAST)", dictCalls["9503"]);
            Assert.Contains("get_SetRtspPath(0,rtsp://127.0.0.1:3/live/video/h264/pc/ch1)", dictCalls["9503"]);
            // Cam1's Login.cgi answers Supervisor-Covert-Unlock=ON; the PTZ camera's port is closed.
            Assert.Contains("get_SetLiveConfig(0,3,1,0,0)", dictCalls["9502"]);
            Assert.Contains("get_SetLiveConfig(0,3,0,0,0)", dictCalls["9504"]);
            // Only the shown string is checked here; its arguments are the form's values for the
            // PTZ camera.
            Assert.Contains("get_SetRGBColor(0,0,0,0,255)", dictCalls["9504"]);
        });
    }

    [Fact]
    public void Pages_RotateByBlockDuration_SnapshotSavesOpenDecoders_CloseReleasesThem() { InChild(nameof(Pages_RotateByBlockDuration_SnapshotSavesOpenDecoders_CloseReleasesThem_)); }

    /// <summary>
    /// lstOpen lives outside Run so that the last check can run after the form has closed.
    /// </summary>
    private static void Pages_RotateByBlockDuration_SnapshotSavesOpenDecoders_CloseReleasesThem_()
    {
        List<ChannelVDPlay> lstOpen = null;
        Run(new[] { "0", "9550", "9590" }, form =>
        {
            TabControl tc = (TabControl)Field(form, "tcLive");
            Assert.Equal("Sequential View", Ui(form, () => form.Text));
            Assert.Equal(TabAlignment.Bottom, Ui(form, () => tc.Alignment));
            Assert.Equal(new[] { "Lobby", "Yard", "Gate" }, Ui(form, () => tc.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
            // Each block has 4 cells (play_path '4,4,4'), laid out on its page as a grid of 2
            // columns and 2 rows.
            Assert.All(Ui(form, () => tc.TabPages.Cast<TabPage>().Select(p => (TableLayoutPanel)p.Controls[0]).ToArray()),
                grid => Assert.Equal(new[] { 2, 2 }, new[] { grid.ColumnCount, grid.RowCount }));

            // Load opens block 0 and preloads block 1; 2 s later block 1 shows, 0 closes, 2 preloads.
            List<ChannelVDPlay> lstFirst = Page(form, 0);
            // The decoder references are copied first, because closing the page sets each entry's
            // DVObj to null, yet the copies keep their recorded calls.
            List<AxVideoDecoderObj> lstFirstVD = lstFirst.Select(c => c.DVObj).ToList();
            // The mapping of layout 9550 runs 9501, 9502, 9503, 9504 | 9505, 0, 0, 0 | 9506, so
            // block 1 yields one decoder; its '0' entries give none.
            Assert.Equal(new[] { "9505" }, Page(form, 1).Select(c => c.strDeviceId));
            Assert.Null(Page(form, 2));
            // Block 0 lasts 2 seconds; up to 8 seconds are allowed for block 2 to be preloaded and
            // for block 0's decoders to be dropped.
            Assert.True(WaitFor(() => Page(form, 2) != null && lstFirst.All(c => c.DVObj == null), 8));
            Assert.Equal(1, Ui(form, () => tc.SelectedIndex));
            // Each closed decoder's last two calls are the close and then the release.
            Assert.All(lstFirstVD, vd => Assert.Equal(new[] { "get_LiveClose(0)", "get_Release(0)" }, Calls(vd).Skip(Calls(vd).Length - 2)));
            lstOpen = Page(form, 1).Concat(Page(form, 2)).ToList();
            // lstOpen[1] is page 2's only decoder: Cam3, 9506, on port 6 with u5/p5.
            Assert.Equal("get_LiveOpen(0,127.0.0.1,6,u5,p5)", Calls(lstOpen[1].DVObj).Last());

            // Ctrl+S after the page change saves one picture per open decoder.
            string strSnap = Seed.Query("SELECT snap_path FROM remote_setting");
            // The key handler is invoked on the form's thread with Ctrl+S, as a key press would
            // deliver it.
            MethodInfo keyDown = typeof(SequenceBarPage).GetMethod("Form_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            Ui(form, () => keyDown.Invoke(form, new object[] { form, new KeyEventArgs(Keys.Control | Keys.S) }));
            // Each open decoder gets exactly one save whose path starts with snap_path (the
            // fixture's SnapDir) plus \SequentialLiveView\ and contains \<device id>_<device
            // name>_, such as \9505_Cam2_.
            Assert.All(lstOpen, c => Assert.Single(Calls(c.DVObj), s => s.StartsWith("get_SaveCurrentImage(0," + strSnap + @"\SequentialLiveView\")
                && s.Contains(@"\" + c.strDeviceId + "_" + c.drOriginChInfo["device_name"] + "_")));
        });
        // Closing the form released the decoders of pages 1 and 2 as well, each ending with the
        // close and then the release.
        Assert.All(lstOpen, c => Assert.Equal(new[] { "get_LiveClose(0)", "get_Release(0)" }, Calls(c.DVObj).Skip(Calls(c.DVObj).Length - 2)));
    }

    [Fact]
    public void PageChanges_CloseEachDecoderOnce_AndOpenItsCameraOnTheNextPage() { InChild(nameof(PageChanges_CloseEachDecoderOnce_AndOpenItsCameraOnTheNextPage_)); }

    private static void PageChanges_CloseEachDecoderOnce_AndOpenItsCameraOnTheNextPage_()
    {
        // Layout 9553 has three pages of one cell each (Cam2, Cam3, Cam2) lasting 9 seconds, so no
        // timed change comes during the check and the pages are changed by hand.
        Run(new[] { "0", "9553", "9590" }, form =>
        {
            TabControl tc = (TabControl)Field(form, "tcLive");
            ChannelVDPlay cvpX = Page(form, 0)[0];
            AxVideoDecoderObj vdX = cvpX.DVObj;
            // Every pool thread waits, so page X is still closing through both changes.
            int iWorkers, iPorts;
            ThreadPool.GetMinThreads(out iWorkers, out iPorts);
            // Capping the pool at its minimum lets the iWorkers blocking items below hold every
            // worker, and busy confirms that all of them started before the pages change.
            Assert.True(ThreadPool.SetMaxThreads(iWorkers, iPorts));
            CountdownEvent busy = new CountdownEvent(iWorkers);
            ManualResetEvent release = new ManualResetEvent(false);
            for (int i = 0; i < iWorkers; i++)
                ThreadPool.QueueUserWorkItem(o => { busy.Signal(); release.WaitOne(); });
            Assert.True(busy.Wait(10000));
            // Two changes, X to Y and then Y to Z, are made while the work queued behind the
            // blocked workers cannot run yet.
            Ui(form, () => tc.SelectedIndex = 1);
            Ui(form, () => tc.SelectedIndex = 2);
            release.Set();
            Assert.True(WaitFor(() => Ui(form, () => cvpX.DVObj == null), 5));
            // X's decoder was closed once, although two page changes came while it was closing.
            Assert.Single(Calls(vdX), "get_LiveClose(0)");
            // Page Z, preloaded while X closed, shows the same Cam2.
            Assert.Equal("get_LiveOpen(0,127.0.0.1,5,u4,p4)", Calls(Page(form, 2)[0].DVObj).Last());
        });
    }

    [Fact]
    public void SinglePageLayout_PlaysItsPage() { InChild(nameof(SinglePageLayout_PlaysItsPage_)); }

    private static void SinglePageLayout_PlaysItsPage_()
    {
        // Layout 9552 has one page with Cam3 lasting 1 second.
        Run(new[] { "0", "9552", "9590" }, form =>
        {
            // Two ticks of its 1 s duration pass too.
            Thread.Sleep(2500);
            // After 2.5 seconds the last call is still the open, so the ticks on this one-page
            // layout did not close its decoder.
            Assert.Equal("get_LiveOpen(0,127.0.0.1,6,u5,p5)", Calls(Page(form, 0).Single().DVObj).Last());
        });
    }

    [Fact]
    public void HoveredDevice_GetsARedFrame_OthersWhite() { InChild(nameof(HoveredDevice_GetsARedFrame_OthersWhite_)); }

    private static void HoveredDevice_GetsARedFrame_OthersWhite_()
    {
        try
        {
            Run(new[] { "0", "9550", "9590" }, form =>
            {
                List<ChannelVDPlay> lst = Page(form, 0);
                // The form watches selections.mousehover; 9502 is the second cell of page 0.
                Seed.Exec("UPDATE selections SET mousehover='9502'");
                Assert.True(WaitFor(() => Ui(form, () => lst[1].pVD.BackColor) == Color.Red, 4));
                Assert.Equal(3, Ui(form, () => lst[1].pVD.Padding.All));
                // The red frame is a padding of 3 pixels, so the decoder sits 3 pixels in on each
                // side: a cell of 300x200 holds a decoder at 3,3,294,194.
                Assert.Equal(new Rectangle(3, 3, lst[1].pVD.Width - 6, lst[1].pVD.Height - 6), Ui(form, () => lst[1].DVObj.Bounds));
                Assert.Equal(Color.White, Ui(form, () => lst[0].pVD.BackColor));
            });
        }
        finally
        {
            // Reset in finally, even after a failed check, because every test shares this database
            // row; Seed also resets it when it is created and disposed.
            Seed.Exec("UPDATE selections SET mousehover='0'");
        }
    }

    [Fact]
    public void TooManyUsers_HidesTheDecoder_AndShowsThePictureBehindIt() { InChild(nameof(TooManyUsers_HidesTheDecoder_AndShowsThePictureBehindIt_)); }

    private static void TooManyUsers_HidesTheDecoder_AndShowsThePictureBehindIt_()
    {
        Run(new[] { "0", "9550", "9590" }, form =>
        {
            ChannelVDPlay cvp = Page(form, 0)[0];
            // Raises the decoder's live-info event with this message on the form's thread, as the
            // decoder would.
            Ui(form, () => { cvp.DVObj.RaiseLiveInfo("Too many user login"); return 0; });
            Assert.False(Ui(form, () => cvp.DVObj.Visible));
            Assert.NotNull(Ui(form, () => cvp.pVD.BackgroundImage));
            Assert.Equal(ImageLayout.Zoom, Ui(form, () => cvp.pVD.BackgroundImageLayout));
        });
    }

    [Fact]
    public void Placement_FullFillsTheScreenAndClearsTheSavedPosition_WindowedUsesAndSavesIt() { InChild(nameof(Placement_FullFillsTheScreenAndClearsTheSavedPosition_WindowedUsesAndSavesIt_)); }

    private static void Placement_FullFillsTheScreenAndClearsTheSavedPosition_WindowedUsesAndSavesIt_()
    {
        Run(new[] { "0", "9550", "9590" }, form =>
        {
            // With only three arguments the form fills the first screen's working area.
            Assert.Equal(Screen.AllScreens[0].WorkingArea, Ui(form, () => form.Bounds));
            Thread.Sleep(1000);
            // The seed stored '1,2,3,4'; one second after a full-screen start, the user's saved
            // position is empty.
            Assert.Equal("", Seed.Query("SELECT sequence_pos FROM privilege_controller_user WHERE user_controller_id='9590'"));
        });
        // The fourth and fifth arguments are "False", and the sixth gives the window as
        // X,Y,Width,Height.
        Run(new[] { "0", "9550", "9590", "False", "False", "100,100,800,600" }, form =>
        {
            Assert.Equal(new Rectangle(100, 100, 800, 600), Ui(form, () => form.Bounds));
            Assert.True(Ui(form, () => form.TopMost));
            Assert.Equal(FormBorderStyle.Sizable, Ui(form, () => form.FormBorderStyle));
            Ui(form, () => form.Location = new Point(150, 120));
            // Read right after the move returns, so the form saves X,Y,Width,Height while it
            // handles the move: 150,120 gives "150,120,800,600".
            Assert.Equal("150,120,800,600", Seed.Query("SELECT sequence_pos FROM privilege_controller_user WHERE user_controller_id='9590'"));
        });
    }

    [Fact]
    public void LayoutWithoutCameras_ShowsTheMessage_AndTheFormClosesItself() { InChild(nameof(LayoutWithoutCameras_ShowsTheMessage_AndTheFormClosesItself_)); }

    private static void LayoutWithoutCameras_ShowsTheMessage_AndTheFormClosesItself_()
    {
        // Layout 9551 has no cameras, so the constructor shows its message and disposes the form
        // before returning, and Application.Run is never called.
        SequenceBarPage form = null;
        int iBoxes = 0;
        Thread t = new Thread(() =>
        {
            // The message box runs its own loop on this thread; the timer closes it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            // A WinForms timer created on this thread ticks inside the message box's loop every
            // 300 ms and closes each form it finds open; iBoxes counts them across ticks.
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    iBoxes++;
                    f.Close();
                }
            };
            timer.Start();
            form = new SequenceBarPage(new[] { "0", "9551", "9590" });
            timer.Dispose();
        });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // The constructor returns only after the message is closed, so the thread ends once the
        // timer has closed it.
        Assert.True(t.Join(15000));
        Assert.True(form.IsDisposed);
        Assert.Equal(1, iBoxes);
    }
}
