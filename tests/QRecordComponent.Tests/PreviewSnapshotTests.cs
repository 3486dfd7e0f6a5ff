/*
 * Checks the preview snapshot database class against a throwaway SQLite file. Open must create the
 * PreviewSnapshotList table in a new file, each AddPreviewSnapshot must insert one row, and adding
 * before Open must fail. Rows are read back through a plain SQLiteConnection, so the test pins the
 * column names and the way unset fields are stored.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using Xunit;

namespace QRecordComponent.Tests
{
    public class PreviewSnapshotTests
    {
        [Fact]
        public void OpenCreatesTheTableAndEachSnapshotIsStored()
        {
            // A fresh GUID-named file each run means Open always starts with no file at all.
            string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var db = new CQPreviewSanpshot_Sub();
                Assert.True(db.Open(strFile));
                Assert.True(db.AddPreviewSnapshot(new CQPreviewSnapshotData { Time = new DateTime(2026, 3, 4, 5, 6, 7, 890), ImageSrc = "src.jpg", ImageSrc_Size = new Size(1920, 1080), ImageS_Size = new Size(160, 90), Raw = "r" }));
                Assert.True(db.AddPreviewSnapshot(new CQPreviewSnapshotData { Time = new DateTime(2026, 3, 4, 5, 6, 8), ImageL = "l.jpg" }));

                var rows = new List<string>();
                using (var conn = new SQLiteConnection("Data Source=" + strFile))
                {
                    conn.Open();
                    // Ordering by Time makes the rows come back in insert order for the comparison
                    // below.
                    using (var cmd = new SQLiteCommand("select Time, Name, Image_Src, Width_Src, Height_Src, Image_L, Width_S, Raw, Raw_Format from PreviewSnapshotList order by Time", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            rows.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", reader.GetDateTime(0), reader.GetString(1), reader.GetString(2),
                                reader.GetInt32(3), reader.GetInt32(4), reader.GetString(5), reader.GetInt32(6), reader.GetString(7), reader.GetString(8)));
                    }
                }
                // Unset text fields read back as empty strings and unset sizes as 0. Milliseconds
                // survive, for example .890 in the first row and .000 in the second.
                Assert.Equal(new[] { "2026-03-04 05:06:07.890||src.jpg|1920|1080||160|r|", "2026-03-04 05:06:08.000|||0|0|l.jpg|0||" }, rows);
            }
            finally
            {
                // Clearing the pools closes pooled connections that still hold the file, so
                // File.Delete can remove it.
                SQLiteConnection.ClearAllPools();
                File.Delete(strFile);
            }
        }

        [Fact]
        public void AddBeforeOpenReturnsFalse()
        {
            // Without Open there is no database, and the add reports false.
            Assert.False(new CQPreviewSanpshot_Sub().AddPreviewSnapshot(new CQPreviewSnapshotData { Time = DateTime.Now }));
        }
    }
}
