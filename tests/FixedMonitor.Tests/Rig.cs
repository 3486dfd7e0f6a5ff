using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DataAccessLibrary;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loopback camera stand-in on 127.0.0.1: Video.cgi streams small MJPEG frames for a few seconds
/// (none while Dead), Login.cgi answers Supervisor-Covert-Unlock=OFF, other CGIs "OK"; every
/// request path is logged.
/// </summary>
public sealed class Camera : IDisposable
{
    private readonly TcpListener m_Listener;
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    public readonly int Port;
    public volatile bool Dead;
    private volatile bool m_Closed;
    private static readonly byte[] Jpeg = MakeJpeg();

    public Camera(int iPort = 0)
    {
        m_Listener = new TcpListener(IPAddress.Loopback, iPort);
        m_Listener.Start();
        Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
        new Thread(() =>
        {
            try
            {
                while (!m_Closed)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public int Count(string strPart) { return Log.Count(p => p.Contains(strPart)); }

    private static byte[] MakeJpeg()
    {
        using (Bitmap bmp = new Bitmap(32, 24))
        using (MemoryStream ms = new MemoryStream())
        {
            bmp.Save(ms, ImageFormat.Jpeg);
            return ms.ToArray();
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream s = client.GetStream();
                StreamReader reader = new StreamReader(s, Encoding.ASCII);
                string strPath = Uri.UnescapeDataString(reader.ReadLine().Split(' ')[1]);
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                Log.Enqueue(strPath);
                if (strPath.Contains("Video.cgi"))
                {
                    Write(s, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                    for (int i = 0; i < 100 && !m_Closed; i++)
                    {
                        if (!Dead)
                        {
                            Write(s, "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Jpeg.Length + "\r\n\r\n");
                            s.Write(Jpeg, 0, Jpeg.Length);
                            Write(s, "\r\n");
                        }
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    string strBody = strPath.Contains("Login.cgi") ? "Supervisor-Covert-Unlock=OFF\n" : "OK\n";
                    Write(s, "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + strBody.Length + "\r\n\r\n" + strBody);
                }
            }
            catch (Exception) { }
        }
    }

    private static void Write(Stream s, string str)
    {
        byte[] data = Encoding.ASCII.GetBytes(str);
        s.Write(data, 0, data.Length);
    }

    public void Dispose()
    {
        m_Closed = true;
        m_Listener.Stop();
    }
}

/// <summary>
/// The tests' rows in MariaDB (ids "fm...", layouts 9108 and 9109, user 9107), a camera, a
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
        Sql("INSERT INTO privilege_device_group (device_group_id, is_NVR, is_DVR, is_PTZ, ocx_format, best_quality, high_quality, middle_quality, remote_quality) VALUES " +
            "('fmg',0,0,0,'h264','Q1','Q2','Q3','Q4'),('fmn',1,0,0,'h264','N1','N2','N3','N4')");
        Sql("INSERT INTO privilege_device (device_id, device_name, device_args, device_group_id) VALUES ('fm1','Lobby',NULL,'fmg'),('fm2','Door','','fmg')," +
            "('fm3','Yard','ResolutionIndependent','fmg'),('fm4','Gate','','fmg'),('fmr1','Rec 1','','fmn'),('fmr2','Rec 2','','fmn')");
        Sql("INSERT INTO privilege_device_additional (device_id) SELECT device_id FROM privilege_device WHERE device_id LIKE 'fm%'");
        // fm2 is a direct camera: its own address (127.0.0.1) replaces the mapped one.
        Sql("INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh, ScaledSourceCh) VALUES " +
            "('fm1','127.0.0.1',@p0,'admin','pw','/ch1','/ch1'),('fm2','localhost',@p0,'admin','pw','/ch1','/ch1'),('fm3','127.0.0.1',@p0,'admin','pw','/ch1','/ch1')," +
            "('fm4','127.0.0.1',@p0,'admin','pw','/ch1','/ch1'),('fmr1','127.0.0.1',@p1,'admin','pw','/ch1','/ch1'),('fmr2','127.0.0.1',@p1,'admin','pw','/ch2','/ch2')",
            Cam.Port, Recorder.Port - 1);
        Sql("INSERT INTO privilege_device_camera_direct (DeviceId, device_group_id, device_name, SourceIp, SourcePort, SourceUserId, SourceUserPw) VALUES " +
            "('fm2','fmg','Door','127.0.0.1',@p0,'admin','pw'),('fmr2','fmn','Rec 2','127.0.0.1',@p1,'admin','pw')", Cam.Port, Recorder.Port - 1);
        // 9108: areas of 4, 1, 1, 1 (a 2x2 wall); 9109: six add-in cells, the first skipped.
        Sql("INSERT INTO nvr_setting (nvr_id, play_path, play_args, live_type, flag_enabled) VALUES ('9108','4,1,1,1','','',0),('9109','1,1,1,1,1,1','1,4,1,1,1,1','1,0,0,0,0,0',1)");
        Sql("INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES ('9108','fm1'),('9108','0'),('9108','fm2'),('9108','fm3'),('9108','fmr1'),('9108','fm4'),('9108','0')," +
            "('9109','fmr2'),('9109','fmr1'),('9109','fm1'),('9109','0'),('9109','fm4')");
        Sql("INSERT INTO privilege_controller_user (user_controller_id, layout_pos) VALUES ('9107','1,2,3,4')");
    }

    public void Sql(string strSql, params object[] values) { Da.GetInfoData(strSql, values); }

    public string Scalar(string strSql) { return Da.GetInfoData(strSql).Tables[0].Rows[0][0].ToString(); }

    public void Select(string strHover = "0", string strPtz = "0")
    {
        Sql("UPDATE selections SET mousehover=@p0, ptz=@p1", strHover, strPtz);
    }

    private void Clean()
    {
        Sql("DELETE FROM privilege_device_group WHERE device_group_id LIKE 'fm%'");
        Sql("DELETE FROM privilege_device WHERE device_id LIKE 'fm%'");
        Sql("DELETE FROM privilege_device_additional WHERE device_id LIKE 'fm%'");
        Sql("DELETE FROM avmediaserver WHERE DeviceId LIKE 'fm%'");
        Sql("DELETE FROM privilege_device_camera_direct WHERE DeviceId LIKE 'fm%'");
        Sql("DELETE FROM nvr_setting WHERE nvr_id IN ('9108','9109')");
        Sql("DELETE FROM nvr_camera_mapping WHERE nvr_id IN ('9108','9109')");
        Sql("DELETE FROM privilege_controller_user WHERE user_controller_id = '9107'");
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
