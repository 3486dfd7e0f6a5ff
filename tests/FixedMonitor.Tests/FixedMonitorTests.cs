/*
 * UI tests for FixedVDPlayer, FixedPlayer and LiveMonitor, run against the Rig fixture's database
 * rows (layouts 9408 and 9409, user 9490) and its camera and recorder endpoints. Each test builds
 * a form from command-line style arguments and shows it while pumping the message loop. It then
 * checks the control tree, the calls each decoder has logged, or how many requests of each kind
 * the camera and recorder saw. Hover and PTZ are driven through the selections table with
 * rig.Select. Forms are closed in finally so that their decoders and timers stop before the next
 * test. LiveMonitor runs in a child process because it reads Language.inc beside the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxVideoDecoderLib;
using FixedMonitor;
using Xunit;

public class FixedMonitorTests : IClassFixture<Rig>
{
    /// <summary>
    /// One Rig serves every test in the class; it is created once through IClassFixture and
    /// disposed after the last test.
    /// </summary>
    private readonly Rig rig;

    public FixedMonitorTests(Rig rig)
    {
        this.rig = rig;
        // xunit builds a new test class instance for each test, so each test starts with hover and
        // ptz reset to "0".
        rig.Select();
    }

    /// <summary>
    /// Pumps once after Show so that Load and layout handlers have run before the caller asserts on
    /// the controls.
    /// </summary>
    private static T Show<T>(T f) where T : Form
    {
        f.Show();
        Application.DoEvents();
        return f;
    }

    /// <summary>
    /// The final DoEvents handles messages left from closing before the next test builds its form.
    /// </summary>
    private static void Done(Form f)
    {
        f.Close();
        f.Dispose();
        Application.DoEvents();
    }

    /// <summary>
    /// Rig.All walks depth first, each control before its children, so decoders come back in cell
    /// order; J1 and the index lookups in J2 and J3 rely on that.
    /// </summary>
    private static List<AxVideoDecoderObj> Decoders(Form f)
    {
        return Rig.All(f).OfType<AxVideoDecoderObj>().ToList();
    }

    /// <summary>
    /// Takes a snapshot under the list's lock so an append cannot interleave; the ';'-joined text
    /// is what the Contains and EndsWith checks match.
    /// </summary>
    private static string Calls(AxVideoDecoderObj d)
    {
        lock (d.Calls)
            return string.Join(";", d.Calls);
    }

    /// <summary>
    /// Reads a private instance field by name through reflection; if the field is renamed, GetField
    /// returns null and the call throws NullReferenceException.
    /// </summary>
    private static object Field(object o, string strName)
    {
        return o.GetType().GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    [Fact]
    public void J1_LayoutWall_OpensEachCameraCell()
    {
        FixedVDPlayer f = Show(new FixedVDPlayer(new[] { "0", "9408", "9490" }));
        try
        {
            // Areas 4,1,1,1: a 2x2 wall, area 0 a 2x2 sub-grid whose "0" cell shows vloss alone.
            TableLayoutPanel tlp = f.Controls.OfType<TableLayoutPanel>().Single();
            Assert.Equal(new[] { 2, 2 }, new[] { tlp.ColumnCount, tlp.RowCount });
            TableLayoutPanel sub = (TableLayoutPanel)tlp.GetControlFromPosition(0, 0);
            Assert.Equal(new[] { 2, 2 }, new[] { sub.ColumnCount, sub.RowCount });
            Control pEmpty = sub.GetControlFromPosition(1, 0);
            Assert.NotNull(pEmpty.BackgroundImage);
            Assert.Empty(pEmpty.Controls);

            // Layout 9408 maps 9401, 0, 9402, 9403, 9411, 9404, 0, and the expected names show one
            // decoder per non-zero device, in mapping order.
            Assert.Equal(new[] { "9401", "9402", "9403", "9411", "9404" }, Decoders(f).Select(d => d.Name).ToArray());
            string strCalls = Calls(Decoders(f)[0]);
            // Channel 1 matches SourceCh "/ch1" of 9401, and the title matches its device_name,
            // Lobby.
            Assert.Contains("get_SetSingleChannel(0,1)", strCalls);
            Assert.Contains("get_SetChannelTitle(0,Lobby)", strCalls);
            // EndsWith: LiveOpen must be the last call, made after channel and title are set.
            Assert.EndsWith("get_LiveOpen(0,127.0.0.1," + rig.Cam.Port + ",admin,pw)", strCalls);
            // The direct camera opens at its own address, not the mapped "localhost".
            Assert.EndsWith("get_LiveOpen(0,127.0.0.1," + rig.Cam.Port + ",admin,pw)", Calls(Decoders(f)[1]));
            // Rig stored "1,2,3,4" for user 9490; after a form built without a window rectangle,
            // the value reads back as empty (an empty or NULL cell both give "" through ToString).
            Assert.Equal("", rig.Scalar("SELECT layout_pos FROM privilege_controller_user WHERE user_controller_id='9490'"));
        }
        finally { Done(f); }
    }

    [Fact]
    public void J2_Selections_HoverFrameAndPtzPause()
    {
        FixedVDPlayer f = Show(new FixedVDPlayer(new[] { "0", "9408", "9490" }));
        try
        {
            AxVideoDecoderObj d1 = Decoders(f)[0];
            Control p3 = Decoders(f)[2].Parent;
            // The form sees selection changes only after it reads the selections table, so each
            // check waits in Rig.Until instead of asserting at once.
            rig.Select("9403");
            Assert.True(Rig.Until(() => p3.BackColor == Color.Red));
            Assert.Equal(3, p3.Padding.All);
            // Hovering 9403 frames only its cell: red with padding 3, while the cell of 9401 stays
            // white.
            Assert.Equal(Color.White, d1.Parent.BackColor);

            // Putting 9401 under PTZ replaces its video with a label, hides the decoder and closes
            // its live stream.
            rig.Select("9403", "9401");
            Assert.True(Rig.Until(() => d1.Parent.Controls.OfType<Label>().Any()));
            Assert.Equal("This device is being controlled.", d1.Parent.Controls.OfType<Label>().Single().Text);
            Assert.False(d1.Visible);
            Assert.EndsWith("get_LiveClose(0)", Calls(d1));

            // Clearing PTZ removes the label and reopens the stream at the same address.
            rig.Select("9403", "0");
            Assert.True(Rig.Until(() => !d1.Parent.Controls.OfType<Label>().Any()));
            Assert.True(d1.Visible);
            Assert.EndsWith("get_LiveOpen(0,127.0.0.1," + rig.Cam.Port + ",admin,pw)", Calls(d1));
        }
        finally { Done(f); }
    }

    [Fact]
    public void J3_TooManyUsers_HidesDecoder()
    {
        FixedVDPlayer f = Show(new FixedVDPlayer(new[] { "0", "9408", "9490" }));
        try
        {
            AxVideoDecoderObj d = Decoders(f)[2];
            Image imgBefore = d.Parent.BackgroundImage;
            // A "Connect fail" message leaves the decoder visible; only "Too many user login"
            // hides it.
            d.RaiseLiveInfo("Connect fail");
            Assert.True(d.Visible);
            d.RaiseLiveInfo("Too many user login");
            Assert.False(d.Visible);
            // NotSame compares references, so the panel must get a different Image object, shown
            // zoomed.
            Assert.NotSame(imgBefore, d.Parent.BackgroundImage);
            Assert.Equal(ImageLayout.Zoom, d.Parent.BackgroundImageLayout);
        }
        finally { Done(f); }
    }

    [Fact]
    public void J4_WindowedAndTVWall_Placement()
    {
        // The sixth argument gives the window as x,y,width,height, and it becomes the form's
        // Bounds.
        FixedVDPlayer f = Show(new FixedVDPlayer(new[] { "0", "9408", "9490", "false", "false", "100,50,640,360" }));
        try
        {
            Assert.Equal(new Rectangle(100, 50, 640, 360), f.Bounds);
            f.Location = new Point(120, 60);
            // Moving the form stores "left,top,width,height" before the next line runs, because
            // nothing is pumped between the move and the query.
            Assert.Equal("120,60,640,360", rig.Scalar("SELECT layout_pos FROM privilege_controller_user WHERE user_controller_id='9490'"));
        }
        finally { Done(f); }

        // A TV wall takes the monitors' bounds and stores no position.
        f = Show(new FixedVDPlayer(new[] { "0", "9408", "9490", "false", "false", "100,50,640,360", "0" }));
        try
        {
            // The seventh argument "0" makes a TV wall; only the first monitor's left edge and
            // width are checked.
            Assert.Equal(Screen.AllScreens[0].Bounds.Left, f.Left);
            Assert.Equal(Screen.AllScreens[0].Bounds.Width, f.Width);
            // Still the value written by the first form, so the TV wall wrote nothing.
            Assert.Equal("120,60,640,360", rig.Scalar("SELECT layout_pos FROM privilege_controller_user WHERE user_controller_id='9490'"));
        }
        finally { Done(f); }
    }

    [Fact]
    public void J5_Close_ReleasesDecodersAndCloses()
    {
        FixedVDPlayer f = Show(new FixedVDPlayer(new[] { "0", "9408", "9490" }));
        // The decoders are collected before Close, because after disposal the control tree is
        // gone.
        List<AxVideoDecoderObj> lst = Decoders(f);
        // Close on a form shown without ShowDialog also disposes it, which IsDisposed confirms.
        f.Close();
        Assert.True(f.IsDisposed);
        // Each decoder's last two calls must be LiveClose followed by Release.
        Assert.All(lst, d => Assert.EndsWith("get_LiveClose(0);get_Release(0)", Calls(d)));
    }

    [Fact]
    public void J6_FixedPlayer_TunesCamerasAndRestartsStalledStreams()
    {
        FixedPlayer f = Show(new FixedPlayer(new[] { "0", "9408", "9490" }));
        try
        {
            // FixedPlayer's cells are buttons named after their devices; the two "0" mappings give
            // unnamed buttons in the same order.
            Assert.Equal(new[] { "9401", "", "9402", "9403", "9411", "9404", "" },
                Rig.All(f).OfType<Button>().Select(b => b.Name).ToArray());
            // 7 channels: level 3, 352x240 at LowFR 6; ResolutionIndependent names middle_quality.
            Assert.True(Rig.Until(() => rig.Cam.Count("Config.cgi") == 4));
            // Three requests carry the Profile4 settings; the fourth, for ResolutionIndependent
            // 9403, uses Q3, the middle_quality of group 9480.
            Assert.Equal(3, rig.Cam.Count("Resolution.Width=352&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=240&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit=6"));
            Assert.Equal(1, rig.Cam.Count("Video.I0.Jpeg.Q3.Framerate=6"));
            // The recorder channel /ch1 is reached on SourcePort + 1.
            Assert.True(Rig.Until(() => rig.Recorder.Count("Config.cgi") == 1 && rig.Recorder.Count("Video.cgi") == 1));

            // A stream without frames shows vloss and is asked for again by the stall check.
            Button btn = Rig.All(f).OfType<Button>().First();
            // imgVloss is compared by reference, so it is read from the form rather than loaded
            // again.
            object imgVloss = Field(f, "imgVloss");
            // The first cell leaving the vloss image means a frame has arrived from 9401.
            Assert.True(Rig.Until(() => btn.BackgroundImage != imgVloss));
            // The stall check touches the cells on the UI thread, in turn with PTZ pause and resume.
            int iUiThread = System.Threading.Thread.CurrentThread.ManagedThreadId, iVlossThread = 0;
            // Records which thread set the vloss image, for the check after the stall.
            btn.BackgroundImageChanged += (s, a) => { if (btn.BackgroundImage == imgVloss) iVlossThread = System.Threading.Thread.CurrentThread.ManagedThreadId; };
            rig.Cam.Dead = true;
            ((System.Timers.Timer)Field(f, "tCheckMjpegStatus")).Interval = 1000;
            // Baseline for counting the Video.cgi requests that the stall check sends again.
            int iBefore = rig.Cam.Count("Video.cgi");
            Assert.True(Rig.Until(() => btn.BackgroundImage == imgVloss && rig.Cam.Count("Video.cgi") >= iBefore + 8));
            // The vloss image must have been set on the test's thread, which is the UI thread.
            Assert.Equal(iUiThread, iVlossThread);
        }
        finally { Done(f); rig.Cam.Dead = false; }

        // Remote: every rate is 2.
        f = Show(new FixedPlayer(new[] { "0", "9408", "9490", "true" }));
        try
        {
            // The fourth argument "true" makes every rate 2, which shows in the Q3 request for
            // 9403.
            Assert.True(Rig.Until(() => rig.Cam.Count("Video.I0.Jpeg.Q3.Framerate=2") == 1));
        }
        finally { Done(f); }
    }

    /// <summary>
    /// FixedPlayer's close leaves its timers and streams running; they are stopped here so they
    /// don't outlive the test.
    /// </summary>
    private static void Done(FixedPlayer f)
    {
        ((System.Timers.Timer)Field(f, "tCheckEMAP")).Stop();
        ((System.Timers.Timer)Field(f, "tCheckMjpegStatus")).Stop();
        // Each channel's decoder stream is stopped by hand, because closing the form leaves the
        // streams running.
        foreach (TalraLix.ChannelPlay cp in (List<TalraLix.ChannelPlay>)Field(f, "lstChannelPlay"))
            cp.mDecoder.StopStream();
        // The cast selects the Form overload; without it, overload resolution would pick this
        // method again and recurse.
        Done((Form)f);
    }

    /// <summary>
    /// LiveMonitor reads Language.inc beside the program, so it is built in a child process of
    /// this assembly (LiveMonitorRun.Main), run from bin/ as the program would be.
    /// </summary>
    private static string RunLiveMonitor(string strArgs)
    {
        // The test assembly is itself an executable whose entry point is LiveMonitorRun.Main,
        // started under mono with the given arguments.
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixedMonitor.Tests.exe") + "\" " + strArgs);
        // Rig has already set the current directory to the root bin/, so the child finds
        // Language.inc and the config there.
        psi.WorkingDirectory = Environment.CurrentDirectory;
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (Process p = Process.Start(psi))
        {
            // Output is read to the end before waiting, so that a full pipe cannot block the child
            // while the parent waits for it to exit.
            string strOut = p.StandardOutput.ReadToEnd();
            // Waits at most 30 s for the child to exit.
            Assert.True(p.WaitForExit(30000));
            return strOut;
        }
    }

    [Fact]
    public void J7_LiveMonitor_OpensAddInCells()
    {
        // Two arguments are enough to build it.
        Assert.Contains("Text=Pre-defined View", RunLiveMonitor("0 9409"));
        // A layout without a row leaves the form bare, not half prepared with add-in cells.
        Assert.Equal("Text=\n", RunLiveMonitor("0 9407 9490 false"));

        // Layout 9409 maps 9412, 9411, 9401, 0, 9404 to six cells, of which the first is skipped.
        string[] arrOut = RunLiveMonitor("0 9409 9490 false").Split('\n');
        Assert.Equal("Text=Pre-defined View", arrOut[0]);
        // Each line has the form "i=calls"; Substring(2) cuts off "i=", which works because the
        // index has one digit.
        Func<int, string> calls = i => arrOut.Single(l => l.StartsWith(i + "=")).Substring(2);
        // Cell 0 is skipped (live_type 1) and its add-in stays idle.
        Assert.Equal("GetControl()", calls(0));
        // Cell 1: a direct recorder camera, opened at its channel as a master device.
        Assert.Contains("SetScaleView(4)", calls(1));
        Assert.Contains("SetStreamFormat(0,H264_ULAW)", calls(1));
        Assert.Contains("SetSingleChannel(0,2)", calls(1));
        // Port Recorder.Port - 1 and channel 2 match 9412, the first device mapped to 9409, so the
        // skipped cell 0 takes no mapping row.
        Assert.Contains("LiveOpen(0,127.0.0.1," + (rig.Recorder.Port - 1) + ",admin,pw)", calls(1));
        Assert.Contains("InitDeviceCmd(0,device=MASTER)", calls(1));
        // Cell 2: a recorder channel, as its slave; cell 4 has no camera.
        Assert.Contains("SetSingleChannel(0,1)", calls(2));
        Assert.Contains("InitDeviceCmd(0,device=SLAVE&channel=", calls(2));
        Assert.Contains("LiveOpen(0,127.0.0.1,", calls(3));
        Assert.DoesNotContain("LiveOpen", calls(4));
    }
}

public static class LiveMonitorRun
{
    /// <summary>
    /// Child process of J7: builds LiveMonitor with the arguments, waits for its add-ins and
    /// prints its title and each add-in's calls as "index=calls".
    /// </summary>
    public static int Main(string[] arr)
    {
        // Building the form is enough to set its title; with two arguments only the title is
        // printed.
        LiveMonitor f = new LiveMonitor(arr);
        Console.WriteLine("Text=" + f.Text);
        // The form is shown only when a user id and a further argument follow, which J7 passes as
        // "9490 false".
        if (arr.Length > 3)
        {
            f.Show();
            // Read again on each call because the add-in list may grow while cells are opened.
            Func<List<object>> addIns = () => ((System.Collections.IEnumerable)typeof(LiveMonitor).GetField("addIns", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)).Cast<object>().ToList();
            Func<object, string> calls = v =>
            {
                List<string> lst = (List<string>)v.GetType().GetField("Calls").GetValue(v);
                lock (lst) return string.Join(";", lst);
            };
            // Waits up to 15 s for six add-ins with the sixth initialised; the result is ignored,
            // so whatever calls exist are printed anyway.
            Rig.Until(() => addIns().Count < 6 || calls(addIns()[5]).Contains("InitDeviceCmd"), 15000);
            for (int i = 0; i < addIns().Count; i++)
                Console.WriteLine(i + "=" + calls(addIns()[i]));
            // Closing the form ends the child's work; Main then returns 0.
            f.Close();
        }
        return 0;
    }
}
