using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataAccessLibrary;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Layout 51: blocks Lobby, Yard, Gate (4,4,4 cells, 2 s each): an NVR (whole device, 4
/// channels), a camera, a multicast camera and a direct PTZ camera; then Cam2; then Cam3.
/// Layout 52 has no cameras. User 57. Cameras sit on closed loopback ports, except Cam1, whose
/// port is a stand-in answering Login.cgi with Supervisor-Covert-Unlock=ON. Programs run from bin/.
/// </summary>
public sealed class Seed : IDisposable
{
    public static readonly string BinDir = FindBin();
    public readonly string SnapDir = Path.Combine(Path.GetTempPath(), "seqbar-snap-" + Guid.NewGuid().ToString("N"));
    private readonly TcpListener m_Cover = new TcpListener(IPAddress.Loopback, 0);

    public Seed()
    {
        Environment.CurrentDirectory = BinDir;
        m_Cover.Start();
        new Thread(ServeCover) { IsBackground = true }.Start();
        Exec(Clean + @"
INSERT INTO nvr_setting (nvr_id, play_path, block_name, block_duration) VALUES ('51','4,4,4','Lobby,Yard,Gate','2,2,2'), ('52','4','Empty','5');
INSERT INTO privilege_device_group (device_group_id, is_NVR, is_PTZ, device_channels) VALUES ('sqg_nvr',1,0,4), ('sqg_cam',0,0,1), ('sqg_ptz',0,1,1);
INSERT INTO privilege_device (device_id, device_name, device_group_id) VALUES ('sq_nvr','NVR','sqg_nvr'), ('sq_cam1','Cam1','sqg_cam'),
 ('sq_mc','Multi','sqg_cam'), ('sq_ptz','Dome','sqg_ptz'), ('sq_cam2','Cam2','sqg_cam'), ('sq_cam3','Cam3','sqg_cam');
INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh, is_multicast) VALUES
 ('sq_nvr','127.0.0.1',1,'admin','pw','0',0), ('sq_cam1','127.0.0.1',@p0,'u1','p1','/ch1',0), ('sq_mc','127.0.0.1',3,'u2','p2','/ch1',1),
 ('sq_ptz','127.0.0.1',4,'u3','p3','/ch1',0), ('sq_cam2','127.0.0.1',5,'u4','p4','/ch1',0), ('sq_cam3','127.0.0.1',6,'u5','p5','/ch1',0);
INSERT INTO privilege_device_camera_direct (DeviceId, device_group_id) VALUES ('sq_ptz','sqg_ptz');
INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES ('51','sq_nvr'), ('51','sq_cam1'), ('51','sq_mc'), ('51','sq_ptz'),
 ('51','sq_cam2'), ('51','0'), ('51','0'), ('51','0'), ('51','sq_cam3');
INSERT INTO privilege_controller_user (user_controller_id, sequence_pos) VALUES ('57','1,2,3,4');
DELETE FROM remote_setting; INSERT INTO remote_setting (snap_path) VALUES (@p1);
UPDATE selections SET mousehover='0';", ((IPEndPoint)m_Cover.LocalEndpoint).Port, SnapDir);
    }

    private const string Clean = @"
DELETE FROM nvr_setting WHERE nvr_id IN ('51','52'); DELETE FROM nvr_camera_mapping WHERE nvr_id IN ('51','52');
DELETE FROM avmediaserver WHERE DeviceId LIKE 'sq\_%'; DELETE FROM privilege_device WHERE device_id LIKE 'sq\_%';
DELETE FROM privilege_device_camera_direct WHERE DeviceId LIKE 'sq\_%'; DELETE FROM privilege_device_group WHERE device_group_id LIKE 'sqg\_%';
DELETE FROM privilege_controller_user WHERE user_controller_id='57';";

    public static void Exec(string strSql, params object[] values)
    {
        new MySQL_DataAccess().GetInfoData(strSql, values);
    }

    public static string Query(string strSql)
    {
        return new MySQL_DataAccess().GetInfoData(strSql).Tables[0].Rows[0][0].ToString();
    }

    private static string FindBin()
    {
        string strDir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(strDir, "VideoSurveillanceSuite.slnx")))
            strDir = Path.GetDirectoryName(strDir.TrimEnd(Path.DirectorySeparatorChar));
        return Path.Combine(strDir, "bin");
    }

    private void ServeCover()
    {
        try
        {
            while (true)
            {
                using (TcpClient client = m_Cover.AcceptTcpClient())
                {
                    NetworkStream s = client.GetStream();
                    StreamReader reader = new StreamReader(s, Encoding.ASCII);
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\nVersion=1\nSupervisor-Covert-Unlock=ON\n");
                    s.Write(reply, 0, reply.Length);
                }
            }
        }
        catch (Exception) { }
    }

    public void Dispose()
    {
        m_Cover.Stop();
        Exec(Clean + " DELETE FROM remote_setting; UPDATE selections SET mousehover='0';");
        if (Directory.Exists(SnapDir))
            Directory.Delete(SnapDir, true);
    }
}
