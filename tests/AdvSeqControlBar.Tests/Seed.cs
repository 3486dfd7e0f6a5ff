using System;
using System.IO;
using DataAccessLibrary;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Layout 9550: blocks Lobby, Yard, Gate (4,4,4 cells, 2, 5 and 2 s): an NVR 9501 (whole device, 4
/// channels), a camera 9502, a multicast camera 9503 and a direct PTZ camera 9504; then Cam2 9505;
/// then Cam3 9506. Layout 9551 has no cameras. Layout 9552: one block, Cam3, 1 s. Layout 9553:
/// blocks X, Y, Z of one cell each (Cam2, Cam3, Cam2), 9 s each. User 9590. Cameras sit on closed
/// loopback ports, except Cam1, whose port is a stand-in answering Login.cgi with
/// Supervisor-Covert-Unlock=ON. Programs run from bin/.
/// </summary>
public sealed class Seed : IDisposable
{
    public static readonly string BinDir = FindBin();
    public readonly string SnapDir = Path.Combine(Path.GetTempPath(), "seqbar-snap-" + Guid.NewGuid().ToString("N"));
    private readonly Camera m_Cover = new Camera { Unlock = "ON" };

    public Seed()
    {
        Environment.CurrentDirectory = BinDir;
        try
        {
            Exec(Clean + @"
INSERT INTO nvr_setting (nvr_id, play_path, block_name, block_duration) VALUES ('9550','4,4,4','Lobby,Yard,Gate','2,5,2'), ('9551','4','Empty','5'),
 ('9552','1','Solo','1'), ('9553','1,1,1','X,Y,Z','9,9,9');
INSERT INTO privilege_device_group (device_group_id, is_NVR, is_PTZ, device_channels) VALUES ('9581',1,0,4), ('9582',0,0,1), ('9583',0,1,1);
INSERT INTO privilege_device (device_id, device_name, device_group_id) VALUES ('9501','NVR','9581'), ('9502','Cam1','9582'),
 ('9503','Multi','9582'), ('9504','Dome','9583'), ('9505','Cam2','9582'), ('9506','Cam3','9582');
INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh, is_multicast) VALUES
 ('9501','127.0.0.1',1,'admin','pw','0',0), ('9502','127.0.0.1',@p0,'u1','p1','/ch1',0), ('9503','127.0.0.1',3,'u2','p2','/ch1',1),
 ('9504','127.0.0.1',4,'u3','p3','/ch1',0), ('9505','127.0.0.1',5,'u4','p4','/ch1',0), ('9506','127.0.0.1',6,'u5','p5','/ch1',0);
INSERT INTO privilege_device_camera_direct (DeviceId, device_group_id) VALUES ('9504','9583');
INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES ('9550','9501'), ('9550','9502'), ('9550','9503'), ('9550','9504'),
 ('9550','9505'), ('9550','0'), ('9550','0'), ('9550','0'), ('9550','9506'), ('9552','9506'), ('9553','9505'), ('9553','9506'), ('9553','9505');
INSERT INTO privilege_controller_user (user_controller_id, sequence_pos) VALUES ('9590','1,2,3,4');
DELETE FROM remote_setting; INSERT INTO remote_setting (snap_path) VALUES (@p1);
UPDATE selections SET mousehover='0';", m_Cover.Port, SnapDir);
        }
        catch (Exception)
        {
            // xunit does not dispose a fixture whose constructor threw: remove what got in.
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Every row the seed adds: ids 9500-9599 (devices 95xx, groups 958x, layouts 9550/9551, user 9590).
    /// </summary>
    private const string Clean = @"
DELETE FROM nvr_setting WHERE nvr_id LIKE '95__'; DELETE FROM nvr_camera_mapping WHERE nvr_id LIKE '95__';
DELETE FROM avmediaserver WHERE DeviceId LIKE '95__'; DELETE FROM privilege_device WHERE device_id LIKE '95__';
DELETE FROM privilege_device_camera_direct WHERE DeviceId LIKE '95__'; DELETE FROM privilege_device_group WHERE device_group_id LIKE '95__';
DELETE FROM privilege_controller_user WHERE user_controller_id LIKE '95__';";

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

    public void Dispose()
    {
        m_Cover.Dispose();
        Exec(Clean + " DELETE FROM remote_setting; UPDATE selections SET mousehover='0';");
        if (Directory.Exists(SnapDir))
            Directory.Delete(SnapDir, true);
    }
}
