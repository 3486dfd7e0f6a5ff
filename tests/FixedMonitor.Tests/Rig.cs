using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using DataAccessLibrary;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests' rows in MariaDB (ids 9400-9499: layouts 9408 and 9409, user 9490), a camera, a
/// recorder reached on SourcePort + channel, and the root bin/ (TalraLix.exe and its config,
/// Pipeline) as the current directory.
/// </summary>
public sealed class Rig : IDisposable
{
    public readonly Camera Cam = new Camera();
    public readonly Camera Recorder = new Camera();
    public readonly MySQL_DataAccess Da = new MySQL_DataAccess();

    public Rig()
    {
        string strRoot = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(strRoot, "bin", "TalraLix.exe.config")))
            strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/', '\\'));
        Environment.CurrentDirectory = Path.Combine(strRoot, "bin");
        // In the field each camera is its own host; here they all share 127.0.0.1:port, so the
        // default of two connections per host would hold back the CGIs behind the streams.
        ServicePointManager.DefaultConnectionLimit = 64;
        // Mono's blocking stream reads hold pool threads; enough of them keep the 1 s polls on time.
        ThreadPool.SetMinThreads(32, 32);

        Clean();
        // A failing insert leaves no rows behind: xunit disposes no fixture whose constructor threw.
        try
        {
            Sql("INSERT INTO privilege_device_group (device_group_id, is_NVR, is_DVR, is_PTZ, ocx_format, best_quality, high_quality, middle_quality, remote_quality) VALUES " +
                "('9480',0,0,0,'h264','Q1','Q2','Q3','Q4'),('9481',1,0,0,'h264','N1','N2','N3','N4')");
            Sql("INSERT INTO privilege_device (device_id, device_name, device_args, device_group_id) VALUES ('9401','Lobby',NULL,'9480'),('9402','Door','','9480')," +
                "('9403','Yard','ResolutionIndependent','9480'),('9404','Gate','','9480'),('9411','Rec 1','','9481'),('9412','Rec 2','','9481')");
            Sql("INSERT INTO privilege_device_additional (device_id) SELECT device_id FROM privilege_device WHERE device_id LIKE '94__'");
            // 9402 is a direct camera: its own address (127.0.0.1) replaces the mapped one.
            Sql("INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh, ScaledSourceCh) VALUES " +
                "('9401','127.0.0.1',@p0,'admin','pw','/ch1','/ch1'),('9402','localhost',@p0,'admin','pw','/ch1','/ch1'),('9403','127.0.0.1',@p0,'admin','pw','/ch1','/ch1')," +
                "('9404','127.0.0.1',@p0,'admin','pw','/ch1','/ch1'),('9411','127.0.0.1',@p1,'admin','pw','/ch1','/ch1'),('9412','127.0.0.1',@p1,'admin','pw','/ch2','/ch2')",
                Cam.Port, Recorder.Port - 1);
            Sql("INSERT INTO privilege_device_camera_direct (DeviceId, device_group_id, device_name, SourceIp, SourcePort, SourceUserId, SourceUserPw) VALUES " +
                "('9402','9480','Door','127.0.0.1',@p0,'admin','pw'),('9412','9481','Rec 2','127.0.0.1',@p1,'admin','pw')", Cam.Port, Recorder.Port - 1);
            // 9408: areas of 4, 1, 1, 1 (a 2x2 wall); 9409: six add-in cells, the first skipped.
            Sql("INSERT INTO nvr_setting (nvr_id, play_path, play_args, live_type, flag_enabled) VALUES ('9408','4,1,1,1','','',0),('9409','1,1,1,1,1,1','1,4,1,1,1,1','1,0,0,0,0,0',1)");
            Sql("INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES ('9408','9401'),('9408','0'),('9408','9402'),('9408','9403'),('9408','9411'),('9408','9404'),('9408','0')," +
                "('9409','9412'),('9409','9411'),('9409','9401'),('9409','0'),('9409','9404')");
            Sql("INSERT INTO privilege_controller_user (user_controller_id, layout_pos) VALUES ('9490','1,2,3,4')");
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Sql(string strSql, params object[] values) { Da.GetInfoData(strSql, values); }

    public string Scalar(string strSql) { return Da.GetInfoData(strSql).Tables[0].Rows[0][0].ToString(); }

    public void Select(string strHover = "0", string strPtz = "0")
    {
        Sql("UPDATE selections SET mousehover=@p0, ptz=@p1", strHover, strPtz);
    }

    private void Clean()
    {
        Sql("DELETE FROM privilege_device_group WHERE device_group_id LIKE '94__'");
        Sql("DELETE FROM privilege_device WHERE device_id LIKE '94__'");
        Sql("DELETE FROM privilege_device_additional WHERE device_id LIKE '94__'");
        Sql("DELETE FROM avmediaserver WHERE DeviceId LIKE '94__'");
        Sql("DELETE FROM privilege_device_camera_direct WHERE DeviceId LIKE '94__'");
        Sql("DELETE FROM nvr_setting WHERE nvr_id IN ('9408','9409')");
        Sql("DELETE FROM nvr_camera_mapping WHERE nvr_id IN ('9408','9409')");
        Sql("DELETE FROM privilege_controller_user WHERE user_controller_id = '9490'");
        Select();
    }

    public void Dispose()
    {
        Clean();
        Cam.Dispose();
        Recorder.Dispose();
    }

    /// <summary>
    /// Pumps the UI thread until the condition holds or ms pass.
    /// </summary>
    public static bool Until(Func<bool> condition, int ms = 8000)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < ms)
        {
            Application.DoEvents();
            if (condition())
                return true;
            Thread.Sleep(20);
        }
        return condition();
    }

    public static Control[] All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
    }
}
