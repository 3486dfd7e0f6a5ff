/*
 * Tests that DataBase reads devices, permissions, record servers and the playback count either
 * from the MySQL server or from an SQLite file. Rows.Seed writes one recorder's rows through
 * whatever insert callback it is given. The same rows therefore land in MySQL through
 * MySQL_DataAccess.GetInfoData, or in a fresh SQLite file through a SQLiteCommand lambda.
 * Rows.CheckRecorder then asserts the same device fields in both cases, and only the device type
 * differs, following the is_NVR flag. The MySQL class deletes its rows before seeding and again on
 * Dispose, so each test starts from exactly the seeded set.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using DataAccessLibrary;
using MultiPlayBack.DB;
using MultiPlayBackCommon.Define;
using Xunit;

namespace MultiPlayBack.Tests
{
    /// <summary>
    /// Rows of one recorder (group 8101, its host /ch0 and channels /ch1, /ch2), a user's
    /// permissions and a record server, written into the database by the given call.
    /// </summary>
    static class Rows
    {
        public static void Seed(Action<string, object[]> exec, int isNVR)
        {
            exec("insert into privilege_device_group (device_group_id, device_group_name, is_NVR, is_DVR, is_CameraStorage) values (@p0, @p1, @p2, @p3, 0)",
                new object[] { "8101", "Recorder 8", isNVR, 1 - isNVR });
            // Three channels: i = 0 gives device 81000 with source channel "/ch0" and mapping 0,
            // and i = 2 gives 81002 with "/ch2". Device id, mapping_ch_id and channel index
            // therefore line up for CheckRecorder.
            for (int i = 0; i < 3; i++)
            {
                exec("insert into privilege_device (device_id, device_name, device_group_id) values (@p0, @p1, @p2)",
                    new object[] { (81000 + i).ToString(), "Recorder 8 CH" + i, "8101" });
                exec("insert into avmediaserver (DeviceId, mapping_ch_id, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    new object[] { (81000 + i).ToString(), i, "127.0.0.1", 8080, "op", "pw", "/ch" + i });
            }
            // User 8901 gets playback only on 81001 and backup only on 81002; device 81000 has no
            // permission row.
            exec("insert into privilege_user_device_permission (userId, deviceId, playback, backup) values (@p0, @p1, @p2, @p3)", new object[] { "8901", "81001", 1, 0 });
            exec("insert into privilege_user_device_permission (userId, deviceId, playback, backup) values (@p0, @p1, @p2, @p3)", new object[] { "8901", "81002", 0, 1 });
            // Port 18081 is also the key that Dispose deletes this row by.
            exec("insert into record_remote (ip, port) values (@p0, @p1)", new object[] { "127.0.0.1", 18081 });
        }

        /// <summary>
        /// Picks group 8101 out of whatever else the database holds and orders it by Channel, so
        /// the positional asserts do not depend on row order. The expected Channel and MappingCH
        /// values 0, 1 and 2 match the seeded SourceCh suffixes and mapping_ch_id.
        /// </summary>
        public static void CheckRecorder(DataBase db, IPDevice.DeviceTypes type)
        {
            List<IPDevice> all;
            Assert.True(db.GetAllDevice(out all));
            List<IPDevice> recorder = all.Where(d => d.GroupID == 8101).OrderBy(d => d.Channel).ToList();
            Assert.Equal(new[] { 81000, 81001, 81002 }, recorder.Select(d => d.DeviceID));
            Assert.Equal(new[] { 0, 1, 2 }, recorder.Select(d => d.Channel));
            Assert.Equal(new[] { 0, 1, 2 }, recorder.Select(d => d.MappingCH));
            Assert.Equal("Recorder 8 CH2", recorder[2].DeviceName);
            // Each channel carries the group name as ModelName and the source login from its
            // avmediaserver row.
            Assert.All(recorder, d =>
            {
                Assert.Equal(type, d.DeviceType);
                Assert.Equal("Recorder 8", d.ModelName);
                Assert.Equal("127.0.0.1", d.IP);
                Assert.Equal(8080, d.Port);
                Assert.Equal("op", d.Account);
                Assert.Equal("pw", d.Password);
            });
        }
    }

    public class DataBaseMySqlTests : IDisposable
    {
        private MySQL_DataAccess m_DB = new MySQL_DataAccess();

        public DataBaseMySqlTests()
        {
            // Deletes rows left by an earlier run that did not clean up, so the seeded inserts do
            // not add duplicates.
            Dispose();
            Rows.Seed((sql, values) => m_DB.GetInfoData(sql, values), 1);
        }

        public void Dispose()
        {
            m_DB.GetInfoData("delete from privilege_device_group where device_group_id = @p0", "8101");
            m_DB.GetInfoData("delete from privilege_device where device_group_id = @p0", "8101");
            m_DB.GetInfoData("delete from avmediaserver where DeviceId in (@p0, @p1, @p2)", "81000", "81001", "81002");
            m_DB.GetInfoData("delete from privilege_user_device_permission where userId = @p0", "8901");
            m_DB.GetInfoData("delete from record_remote where port = @p0", 18081);
        }

        private static DataBase Init()
        {
            DataBase db = new DataBase();
            // With no file path given, the asserts in the tests below expect the rows seeded into
            // MySQL.
            Assert.True(db.Init("127.0.0.1", null));
            return db;
        }

        [Fact]
        public void InitAddsTheMissingPlaybackCountColumnBack()
        {
            // Renames the column away so Init finds it missing; the test then expects Init to add
            // it back and read the value 4.
            Assert.True(m_DB.UpdateInfoData("ALTER TABLE system_config CHANGE max_multipalyback_count old_count INT DEFAULT 4"));
            try
            {
                DataBase db = new DataBase();
                // The SQLite path does not exist, so the count must come from the server at
                // 127.0.0.1.
                Assert.True(db.Init("127.0.0.1", Path.Combine(Path.GetTempPath(), "no-such-multiplayback.db")));
                int count;
                Assert.True(db.GetMaxPlaybackCount(out count));
                Assert.Equal(4, count);
            }
            finally
            {
                // If Init re-created the column, the renamed copy is dropped. If the drop fails,
                // the copy is renamed back so later runs still find max_multipalyback_count.
                if (!m_DB.UpdateInfoData("ALTER TABLE system_config DROP COLUMN old_count"))
                    m_DB.UpdateInfoData("ALTER TABLE system_config CHANGE old_count max_multipalyback_count INT DEFAULT 4");
            }
        }

        [Fact]
        public void DevicesCarryTheirSourceLoginChannelAndGroupType()
        {
            Rows.CheckRecorder(Init(), IPDevice.DeviceTypes.NVR);
        }

        [Fact]
        public void PermissionIsTheUsersPlaybackAndBackupFlags()
        {
            DataBase db = Init();
            // other asks about the same device as ch1 but for user 8902, who has no permission
            // rows. GetPermission still returns true, and both flags must stay false.
            IPDevice ch1 = new IPDevice { DeviceID = 81001 }, ch2 = new IPDevice { DeviceID = 81002 }, other = new IPDevice { DeviceID = 81001 };
            Assert.True(db.GetPermission(ch1, 8901));
            Assert.True(db.GetPermission(ch2, 8901));
            Assert.True(db.GetPermission(other, 8902));
            Assert.True(ch1.CanPlayback && !ch1.CanBackup);
            Assert.True(!ch2.CanPlayback && ch2.CanBackup);
            Assert.False(other.CanPlayback || other.CanBackup);
        }

        [Fact]
        public void RecordServersAreReadAsEndPoints()
        {
            List<IPEndPoint> ends;
            Assert.True(Init().GetRecordRemote(out ends));
            Assert.Contains(new IPEndPoint(IPAddress.Loopback, 18081), ends);
        }
    }

    public class DataBaseSQLiteTests
    {
        [Fact]
        public void AnSQLiteFileIsReadInsteadOfTheServer()
        {
            // A GUID in the file name keeps repeated or parallel runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "multiplayback-" + Guid.NewGuid().ToString("N") + ".db");
            // The connection is disposed before DataBase opens the file, so the seeded rows are
            // written and the test no longer holds the file.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                Action<string, object[]> exec = (sql, values) =>
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        for (int i = 0; i < values.Length; i++)
                            cmd.Parameters.AddWithValue("@p" + i, values[i]);
                        cmd.ExecuteNonQuery();
                    }
                };
                // Only the tables and columns DataBase reads are created, and system_config gets
                // no row. The test still expects GetMaxPlaybackCount to give 1 for this file.
                exec("create table system_config (max_multipalyback_count int default 4)", new object[0]);
                exec("create table record_remote (ip varchar(64), port int)", new object[0]);
                exec("create table privilege_device (device_id varchar(64), device_name varchar(255), device_group_id varchar(64))", new object[0]);
                exec("create table avmediaserver (DeviceId varchar(64), mapping_ch_id int, SourceIp varchar(64), SourcePort int, SourceUserId varchar(64), SourceUserPw varchar(64), SourceCh varchar(32))", new object[0]);
                exec("create table privilege_device_group (device_group_id varchar(64), device_group_name varchar(255), is_NVR int, is_DVR int, is_CameraStorage int)", new object[0]);
                exec("create table privilege_user_device_permission (userId varchar(64), deviceId varchar(64), playback int, backup int)", new object[0]);
                // isNVR 0 seeds a DVR group, which CheckRecorder verifies further down.
                Rows.Seed(exec, 0);
            }
            try
            {
                DataBase db = new DataBase();
                // The address is from a range reserved for documentation, where nothing answers,
                // so the asserts pass only if the rows come from the file.
                Assert.True(db.Init("192.0.2.1", file));
                int count;
                Assert.True(db.GetMaxPlaybackCount(out count));
                Assert.Equal(1, count);
                Rows.CheckRecorder(db, IPDevice.DeviceTypes.DVR);
                IPDevice ch2 = new IPDevice { DeviceID = 81002 };
                Assert.True(db.GetPermission(ch2, 8901));
                Assert.True(ch2.CanBackup);
            }
            finally
            {
                // System.Data.SQLite pools connections and can keep the file open after Close.
                // ClearAllPools releases it so that File.Delete does not hit a file still in use.
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
