/*
 * Shared xunit fixture for the TalraLix UI tests. It prepares a working folder with a copy of
 * TalraLix.exe, seeds MariaDB rows whose ids start with 93, and runs three loopback cameras;
 * Dispose removes those rows again. Cleaning also runs before seeding, so leftover rows cannot
 * collide with the inserts. Parallel runs are off for the assembly, because every test shares
 * these rows, the selections table and the current directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AxVideoDecoderLib;
using DataAccessLibrary;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Rows of the tests in MariaDB (ids 9300-9399), three cameras, and a working folder holding
/// TalraLix.exe with its config (MonitorEvent on) as the current directory.
/// </summary>
public sealed class Rig : IDisposable
{
    public readonly Camera Cam = new Camera();
    public readonly Camera DeadCam = new Camera(true);
    public readonly Camera Recorder = new Camera();
    public readonly MySQL_DataAccess Da = new MySQL_DataAccess();

    public Rig()
    {
        // One stand-in serves several cameras: allow more than two connections to it.
        ServicePointManager.DefaultConnectionLimit = 32;
        string strBin = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs from the test binary folder through its parents until one holds
        // bin\TalraLix.exe.config; the program under test is copied from that bin folder.
        while (!File.Exists(Path.Combine(strBin, "bin", "TalraLix.exe.config")))
            strBin = Path.GetDirectoryName(strBin.TrimEnd('/', '\\'));
        strBin = Path.Combine(strBin, "bin");
        string strWork = Path.Combine(Path.GetTempPath(), "TalraLix.Tests");
        Directory.CreateDirectory(strWork);
        File.Copy(Path.Combine(strBin, "TalraLix.exe"), Path.Combine(strWork, "TalraLix.exe"), true);
        // The copied config differs only in MonitorEvent, switched from false to true. If the key
        // is spelled differently, the plain text Replace leaves it unchanged.
        File.WriteAllText(Path.Combine(strWork, "TalraLix.exe.config"), File.ReadAllText(Path.Combine(strBin, "TalraLix.exe.config"))
            .Replace("key=\"MonitorEvent\" value=\"false\"", "key=\"MonitorEvent\" value=\"true\""));
        Environment.CurrentDirectory = strWork;

        Clean();
        // A failing insert leaves no rows behind: xunit disposes no fixture whose constructor threw.
        try
        {
            // Group 9380 is a one-channel, non-NVR group with quality names Q1 to Q4; 9381 is an
            // NVR group with two channels and empty quality names.
            Sql("INSERT INTO privilege_device_group (device_group_id, is_NVR, device_channels, best_quality, high_quality, middle_quality, remote_quality) VALUES ('9380',0,1,'Q1','Q2','Q3','Q4'),('9381',1,2,'','','','')");
            Sql("INSERT INTO privilege_device (device_id, device_name, device_args, device_group_id) VALUES ('9301','Lobby',NULL,'9380'),('9302','Yard','ResolutionIndependent','9380'),('9303','Gate','','9380'),('9304','Dead','','9380'),('9305','Spare','','9380'),('9310','Recorder','','9381'),('9311','Rec 1','','9381'),('9312','Rec 2','','9381')");
            Sql("INSERT INTO privilege_device_additional (device_id) SELECT device_id FROM privilege_device WHERE device_id LIKE '93__'");
            // 9301 to 9303 point at Cam, 9304 at DeadCam, and the recorder 9310 with its channels
            // 9311 and 9312 at Recorder, told apart by their /chN suffix. 9305 gets no row.
            Sql("INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh) VALUES ('9301','127.0.0.1',@p0,'admin','pw','/ch1'),('9302','127.0.0.1',@p0,'admin','pw','/ch1'),('9303','127.0.0.1',@p0,'admin','pw','/ch1')," +
                "('9304','127.0.0.1',@p1,'admin','pw','/ch1'),('9310','127.0.0.1',@p2,'admin','pw','/ch0'),('9311','127.0.0.1',@p2,'admin','pw','/ch1'),('9312','127.0.0.1',@p2,'admin','pw','/ch2')", Cam.Port, DeadCam.Port, Recorder.Port);
            // Area 9355 holds 9301, 9302 and 9303; area 9356 swaps 9303 for the dead camera 9304.
            Sql("INSERT INTO privilege_device_area_mapping (area_id, device_id) VALUES ('9355','9301'),('9355','9302'),('9355','9303'),('9356','9301'),('9356','9302'),('9356','9304')");
            Sql("INSERT INTO nvr_setting (nvr_id, play_path) VALUES ('9370','2,1'),('9372','7')");
            // NVR 9370 maps 9301, an empty slot "0" and 9303 under layout "2,1"; 9372 maps 9305
            // and 9301 under "7". 9371 has no nvr_setting row at all.
            Sql("INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES ('9370','9301'),('9370','0'),('9370','9303'),('9372','9305'),('9372','9301')");
            Sql("INSERT INTO privilege_controller_user (user_controller_id, emap_pos) VALUES ('9390','1,2,3,4')");
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Sql(string strSql, params object[] values) { Da.GetInfoData(strSql, values); }

    /// <summary>
    /// Returns the first column of the first row as text, and throws when the query returns no
    /// rows.
    /// </summary>
    public string Scalar(string strSql) { return Da.GetInfoData(strSql).Tables[0].Rows[0][0].ToString(); }

    public void Select(string strHover = "0", string strPtz = "0", string strDevice = "0", string strPreset = "0", string strArea = "0")
    {
        // With no WHERE clause, every row of selections gets the five values; each omitted
        // argument resets its column to "0".
        Sql("UPDATE selections SET mousehover=@p0, ptz=@p1, deviceid=@p2, presetid=@p3, areaid=@p4", strHover, strPtz, strDevice, strPreset, strArea);
    }

    private void Clean()
    {
        // LIKE '93__' matches only four-character ids starting with 93, and '937_' the NVR ids
        // 9370 to 9379, so only the fixture's own rows are deleted.
        Sql("DELETE FROM privilege_device_group WHERE device_group_id LIKE '93__'");
        foreach (string strTable in new[] { "privilege_device", "privilege_device_additional", "privilege_device_area_mapping", "av_status_log" })
            Sql("DELETE FROM " + strTable + " WHERE device_id LIKE '93__'");
        Sql("DELETE FROM avmediaserver WHERE DeviceId LIKE '93__'");
        Sql("DELETE FROM nvr_setting WHERE nvr_id LIKE '937_'");
        Sql("DELETE FROM nvr_camera_mapping WHERE nvr_id LIKE '937_'");
        Sql("DELETE FROM privilege_controller_user WHERE user_controller_id = '9390'");
        Select();
    }

    public void Dispose()
    {
        Clean();
        Cam.Dispose();
        DeadCam.Dispose();
        Recorder.Dispose();
    }

    /// <summary>
    /// Pumps the UI thread until the condition holds or ms pass.
    /// </summary>
    public static bool Until(Func<bool> condition, int ms = 15000)
    {
        Stopwatch sw = Stopwatch.StartNew();
        // Each round runs pending window messages before testing, so the condition sees what the
        // form did on the UI thread. One last check after the timeout catches a change made during
        // the final sleep.
        while (sw.ElapsedMilliseconds < ms)
        {
            Application.DoEvents();
            if (condition())
                return true;
            Thread.Sleep(20);
        }
        return condition();
    }

    public static IEnumerable<Control> All(Control parent)
    {
        // Depth-first, each control before its children, over the whole tree below parent but not
        // parent itself.
        foreach (Control c in parent.Controls)
        {
            yield return c;
            foreach (Control child in All(c))
                yield return child;
        }
    }

    public static List<AxVideoDecoderObj> Decoders(Form f)
    {
        // Disposed decoders are skipped, so controls discarded by a regrid are not counted.
        return All(f).OfType<AxVideoDecoderObj>().Where(d => !d.IsDisposed).ToList();
    }

    public static string Calls(AxVideoDecoderObj d)
    {
        // Joins the decoder's call list with ";" under a lock on that list, giving the text the
        // tests match with Contains and EndsWith.
        lock (d.Calls)
            return string.Join(";", d.Calls);
    }
}
