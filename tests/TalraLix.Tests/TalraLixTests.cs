/*
 * Drives the TalraLix forms AdvVDPlayer, AdvNewPlayer and LiveMonitor against the Rig fixture's
 * rows and loopback cameras, and checks a message callback. Each test builds a form from a string
 * array, shows it, polls with Rig.Until while the UI thread is pumped, then asserts on decoder
 * call logs, the control tree, camera request logs and database rows. Judging by the ids used, the
 * array carries an area id second, a device id third, the controller user 9390 fifth and an NVR id
 * seventh. Writing the selections table is how a test steers an open form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AxVideoDecoderLib;
using TalraLix;
using Xunit;

public class TalraLixTests : IClassFixture<Rig>
{
    private readonly Rig rig;

    /// <summary>
    /// xunit makes a new instance per test while sharing the one Rig, so resetting selections here
    /// starts every test from all zeros.
    /// </summary>
    public TalraLixTests(Rig rig)
    {
        this.rig = rig;
        rig.Select();
    }

    private static T Show<T>(T f) where T : Form
    {
        f.Show();
        return f;
    }

    private static void Done(Form f)
    {
        f.Close();
        f.Dispose();
        // Pumps pending messages once, so the close and dispose are handled before the next form
        // opens.
        Application.DoEvents();
    }

    private static AxVideoDecoderObj Decoder(Form f, string strDeviceId)
    {
        // Single throws when no decoder, or more than one, has that device id as its Name.
        return Rig.Decoders(f).Single(d => d.Name == strDeviceId);
    }

    [Fact]
    public void J1_AreaDeviceAndNvrLayout_OpenDecoders()
    {
        AdvVDPlayer f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "true" }));
        try
        {
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 3));
            string strCalls = Rig.Calls(Decoder(f, "9302"));
            Assert.Contains("get_SetTransferMethod(0,TCP)", strCalls);
            Assert.Contains("get_SetSingleChannel(0,1)", strCalls);
            Assert.Contains("get_SetChannelTitle(0,Yard)", strCalls);
            // EndsWith requires LiveOpen to be the last recorded call, after the transfer, channel
            // and title setup.
            Assert.EndsWith("get_LiveOpen(0,127.0.0.1," + rig.Cam.Port + ",admin,pw)", strCalls);
            Assert.True(rig.Cam.Saw("/cgi-bin/guest/Login.cgi"));
            // The user's saved position, seeded as 1,2,3,4, is expected to be empty once this form
            // is open.
            Assert.Equal("", rig.Scalar("SELECT emap_pos FROM privilege_controller_user WHERE user_controller_id='9390'"));
        }
        finally { Done(f); }

        // A whole recorder ("/ch0") opens each of its channels.
        f = Show(new AdvVDPlayer(new[] { "0", "0", "9310", "0", "9390", "true" }));
        try
        {
            // 9310 itself gets no decoder; its channels 9311 and 9312 each get one.
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 2));
            Assert.Contains("get_SetSingleChannel(0,2)", Rig.Calls(Decoder(f, "9312")));
            Assert.Contains("get_LiveOpen(0,127.0.0.1," + rig.Recorder.Port, Rig.Calls(Decoder(f, "9311")));
        }
        finally { Done(f); }

        // NVR layout "2,1": two areas give a 1x1 outer grid with the first area (9301 and an empty "0").
        f = Show(new AdvVDPlayer(new[] { "0", "0", "0", "0", "9390", "true", "9370" }));
        try
        {
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 1));
            Assert.Equal("9301", Rig.Decoders(f)[0].Name);
            // Decoder, its panel, then a TableLayoutPanel with two columns.
            Assert.Equal(2, ((TableLayoutPanel)Rig.Decoders(f)[0].Parent.Parent).ColumnCount);
        }
        finally { Done(f); }
    }

    [Fact]
    public void J2_Selections_HoverPtzAndPreset()
    {
        AdvVDPlayer f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "true" }));
        try
        {
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 3));
            Panel p2 = (Panel)Decoder(f, "9302").Parent;
            rig.Select(strHover: "9302");
            // Hovering on 9302 turns its panel red with a 3-pixel padding border, while 9301's
            // panel stays white.
            Assert.True(Rig.Until(() => p2.BackColor == Color.Red));
            Assert.Equal(3, p2.Padding.All);
            Assert.Equal(Color.White, Decoder(f, "9301").Parent.BackColor);

            AxVideoDecoderObj d1 = Decoder(f, "9301");
            rig.Select(strPtz: "9301");
            // Under PTZ control the decoder is hidden, its live stream closed, and a label added
            // beside it.
            Assert.True(Rig.Until(() => d1.Parent.Controls.OfType<Label>().Any()));
            Assert.Equal("This device is being controlled.", d1.Parent.Controls.OfType<Label>().Single().Text);
            Assert.False(d1.Visible);
            Assert.Contains("get_LiveClose(0)", Rig.Calls(d1));

            rig.Select();
            Assert.True(Rig.Until(() => !d1.Parent.Controls.OfType<Label>().Any()));
            Assert.True(d1.Visible);
            // Two LiveOpen calls: one at start and one when the PTZ selection is cleared.
            Assert.Equal(2, d1.Calls.Count(c => c.StartsWith("get_LiveOpen")));

            rig.Select(strDevice: "9303", strPreset: "3");
            // The test expects preset 3 to reach the camera as Preset.Go=2.
            Assert.True(Rig.Until(() => rig.Cam.Saw("/cgi-bin/user/PTZ.cgi?action=set&Preset.Go=2")));
        }
        finally { Done(f); }
    }

    [Fact]
    public void J3_NewStatusLogRow_ShowsItsDevice()
    {
        rig.Sql("INSERT INTO av_status_log (device_id) VALUES ('9301')");
        AdvVDPlayer f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "true" }));
        try
        {
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 3));
            // Rows logged before the start are not followed.
            rig.Sql("INSERT INTO av_status_log (device_id) VALUES ('9303')");
            // The row inserted after start narrows the view to the single decoder for 9303.
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 1 && Rig.Decoders(f)[0].Name == "9303"));
        }
        finally { Done(f); }
    }

    [Fact]
    public void J4_TooManyUsers_HidesDecoder()
    {
        AdvVDPlayer f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "true" }));
        try
        {
            Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 3));
            AxVideoDecoderObj d = Decoder(f, "9301");
            // "Connected" leaves the decoder visible; "Too many user login" hides it and sets the
            // panel's background image to Zoom.
            d.RaiseLiveInfo("Connected");
            Assert.True(d.Visible);
            d.RaiseLiveInfo("Too many user login");
            Assert.True(Rig.Until(() => !d.Visible));
            Assert.Equal(ImageLayout.Zoom, d.Parent.BackgroundImageLayout);
        }
        finally { Done(f); }
    }

    [Fact]
    public void J5_WindowedMove_SavesPosition_TvWallDoesNot()
    {
        // With "false" and the bounds 30,40,400,300, the form opens at 400x300.
        AdvVDPlayer f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "false", "0", "30,40,400,300" }));
        try
        {
            Assert.Equal(new Size(400, 300), f.Size);
            f.Location = new Point(50, 60);
            // Moving to 50,60 keeps the size, so the saved row becomes 50,60,400,300 within 2 s.
            Assert.True(Rig.Until(() => rig.Scalar("SELECT emap_pos FROM privilege_controller_user WHERE user_controller_id='9390'") == "50,60,400,300", 2000));
        }
        finally { Done(f); }

        // With a ninth argument "0", the form spans the first screen's width, and moving it leaves
        // the saved 50,60,400,300 unchanged.
        f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "false", "0", "1,1,1,1", "0" }));
        try
        {
            Assert.Equal(Screen.AllScreens[0].Bounds.Width, f.Width);
            f.Location = new Point(70, 80);
            Assert.Equal("50,60,400,300", rig.Scalar("SELECT emap_pos FROM privilege_controller_user WHERE user_controller_id='9390'"));
        }
        finally { Done(f); }
    }

    [Fact]
    public void J6_Close_HidesAndReleasesDecoders()
    {
        AdvVDPlayer f = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "true" }));
        Assert.True(Rig.Until(() => Rig.Decoders(f).Count == 3));
        // Close hides the form without disposing it, and each decoder's log must end with
        // LiveClose then Release.
        f.Close();
        Assert.False(f.Visible);
        Assert.False(f.IsDisposed);
        Assert.All(Rig.Decoders(f), d => Assert.EndsWith("get_LiveClose(0);get_Release(0)", Rig.Calls(d)));
        f.Dispose();
    }

    [Fact]
    public void J7_AdvNewPlayer_MjpegGridTuningAndStallRestart()
    {
        AdvNewPlayer f = Show(new AdvNewPlayer(new[] { "0", "9356", "0", "0", "9390", "true" }));
        try
        {
            // Area 9356 maps 9301, 9302 and 9304; sorting makes the comparison independent of grid
            // order.
            Assert.Equal(new[] { "9301", "9302", "9304" }, Rig.All(f).OfType<Button>().Select(b => b.Name).OrderBy(n => n));
            Button b1 = Rig.All(f).OfType<Button>().Single(b => b.Name == "9301");
            // A 32-pixel-wide background image means a frame from Cam, whose JPEG is 32x24,
            // reached the button.
            Assert.True(Rig.Until(() => b1.BackgroundImage != null && b1.BackgroundImage.Width == 32));
            Assert.True(Rig.Until(() => rig.Cam.Saw("Config.cgi?action=set&Media.Profiles.Profile4.VideoEncoderConfiguration.Encoding=JPEG&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Width=720&Media.Profiles.Profile4.VideoEncoderConfiguration.Resolution.Height=480&Media.Profiles.Profile4.VideoEncoderConfiguration.RateControl.FrameRateLimit=10")));
            Assert.True(Rig.Until(() => rig.Cam.Saw("Config.cgi?action=set&Video.I0.Jpeg.Q2.Framerate=10")));
            // The stream is requested at Q2, the profile whose frame rate the call above sets to
            // 10.
            Assert.True(rig.Cam.Saw("Video.cgi?media=MJPEG&resolution=Q2"));
            // The dead camera's stream is restarted after a 5 s tick without frames; its cell keeps vloss.
            Assert.True(Rig.Until(() => rig.DeadCam.Log.Count(p => p.Contains("Video.cgi")) >= 2, 12000));
            // 64 pixels wide, unlike Cam's 32, so 9304's image is not a camera frame.
            Assert.Equal(64, Rig.All(f).OfType<Button>().Single(b => b.Name == "9304").BackgroundImage.Width);
        }
        finally { f.DoStopAllChannel(); Done(f); }

        // Three arguments, a single device (S1, S2).
        f = Show(new AdvNewPlayer(new[] { "0", "0", "9303" }));
        try
        {
            Assert.Equal("9303", Rig.All(f).OfType<Button>().Single().Name);
        }
        finally { f.DoStopAllChannel(); Done(f); }
    }

    [Fact]
    public void J8_LiveMonitor_ResetsSelections_AndFollowsArea()
    {
        // 9359 has no rows; the LiveMonitor constructor must reset both columns to 0 before the
        // form is shown.
        rig.Select(strDevice: "9359", strArea: "9359");
        LiveMonitor f = new LiveMonitor(new[] { "0" });
        try
        {
            Assert.Equal("0|0", rig.Scalar("SELECT CONCAT(areaid, '|', deviceid) FROM selections"));
            Show(f);
            // Area "0" shows the devices of the whole database (other tests' rows too: at least 3 columns); then area 9355, 2x2.
            Assert.True(Rig.Until(() => f.Controls.OfType<TableLayoutPanel>().Single().ColumnCount >= 3));
            rig.Select(strArea: "9355");
            // Three devices give a 2x2 grid, and this view asks Cam for CIF resolution.
            Assert.True(Rig.Until(() => f.Controls.OfType<TableLayoutPanel>().Single().ColumnCount == 2 && rig.Cam.Saw("Video.cgi?media=MJPEG&resolution=CIF")));
            // Only names starting with 93 are counted, so devices from other rows in the database
            // do not matter.
            Assert.Equal(3, Rig.All(f).OfType<Button>().Count(b => b.Name.StartsWith("93")));
            // 9304 alone, then 9303 (shown by the area before, not now) is shown too.
            rig.Select(strDevice: "9304", strArea: "9355");
            // A device selection inside the area narrows the grid to that one device.
            Assert.True(Rig.Until(() => f.Controls.OfType<TableLayoutPanel>().Single().ColumnCount == 1));
            rig.Select(strDevice: "9303", strArea: "9355");
            Assert.True(Rig.Until(() => f.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<Button>().Any(b => b.Name == "9303")));
        }
        finally { f.DoStopAllChannel(); Done(f); }
    }

    [Fact]
    public void AreaAndDeviceSelection_Regrid()
    {
        AdvNewPlayer f = Show(new AdvNewPlayer(new[] { "0", "9356", "0", "0", "9390", "true" }));
        try
        {
            rig.Select(strArea: "9355");
            // Switching from area 9356 to 9355 brings in 9303, which only 9355 maps.
            Assert.True(Rig.Until(() => Rig.All(f).OfType<Button>().Any(b => b.Name == "9303")));
            rig.Select(strArea: "9355", strDevice: "9304");
            Assert.True(Rig.Until(() => Rig.All(f).OfType<Button>().Select(b => b.Name).SequenceEqual(new[] { "9304" })));
        }
        finally { f.DoStopAllChannel(); Done(f); rig.Select(); }

        // The finally above reset selections, so this form starts from area 9355 alone.
        AdvVDPlayer v = Show(new AdvVDPlayer(new[] { "0", "9355", "0", "0", "9390", "true" }));
        try
        {
            Assert.True(Rig.Until(() => Rig.Decoders(v).Count == 3));
            rig.Select(strArea: "9356");
            // Area 9356 brings in the dead camera 9304. The device selection then narrows the grid
            // to 9303, although 9356 does not map it.
            Assert.True(Rig.Until(() => Rig.Decoders(v).Any(d => d.Name == "9304")));
            rig.Select(strArea: "9356", strDevice: "9303");
            Assert.True(Rig.Until(() => Rig.Decoders(v).Count == 1 && Rig.Decoders(v)[0].Name == "9303"));
        }
        finally { Done(v); }
    }

    [Fact]
    public void NvrLayouts_MissingSetting_DeviceWithoutMediaServer()
    {
        AdvNewPlayer f = Show(new AdvNewPlayer(new[] { "0", "0", "0", "0", "9390", "true", "9371" }));
        // 9371 has no nvr_setting row, so the form shows a single cell named "0".
        try { Assert.Equal("0", Rig.All(f).OfType<Button>().Single().Name); }
        finally { Done(f); }

        // "7" of 9305 (no avmediaserver row) and 9301: the pool thread's tuning goes past 9305 to
        // 9301 (level 3), where the program would have ended.
        f = Show(new AdvNewPlayer(new[] { "0", "0", "0", "0", "9390", "true", "9372" }));
        try { Assert.True(Rig.Until(() => rig.Cam.Saw("Resolution.Width=352"))); }
        finally { f.DoStopAllChannel(); Done(f); }

        AdvVDPlayer v = Show(new AdvVDPlayer(new[] { "0", "0", "0", "0", "9390", "true", "9371" }));
        // AdvVDPlayer shows the same single "0" cell as a plain Panel, not a decoder.
        try { Assert.Equal("0", Rig.All(v).OfType<Panel>().Single(p => !(p is TableLayoutPanel)).Name); }
        finally { Done(v); }
    }

    [Fact]
    public void J9_MessageCallback_ShowsModalBox()
    {
        CMSMessageInterface.ICallbackService cb = new MessageCallback();
        string strSeen = null;
        // A Windows Forms timer ticks on the UI thread, and a modal box keeps pumping that
        // thread's messages. So the tick can find and close the box while SendCallbackMessage is
        // still running.
        Timer t = new Timer { Interval = 200 };
        t.Tick += (s, e) =>
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(fm => fm.Text == "TalraLix");
            if (box != null)
            {
                strSeen = box.Text;
                t.Stop();
                box.Close();
            }
        };
        t.Start();
        cb.SendCallbackMessage("Camera offline");
        // Checked after the call returns: strSeen is set only if the box appeared and the timer
        // closed it.
        Assert.Equal("TalraLix", strSeen);
    }
}
