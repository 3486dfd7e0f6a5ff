/*
 * Stores preview snapshot records in an SQLite table: Open opens the database file through the
 * base class and then creates the PreviewSnapshotList table, and AddPreviewSnapshot inserts one
 * CQPreviewSnapshotData row into it. The insert opens and closes its own connection through the
 * base Internal_Open and Internal_Close pair, so callers only pass the data.
 */
using System;
using System.Windows;
using System.Data.SQLite;
using QSQLite;
using QCommon.Log;
using QRecordComponent.DB.Define;

namespace QRecordComponent.DB
{
    /// <summary>
    /// 預覽快照
    /// </summary>
    public class CQPreviewSanpshot_Sub : CQSQLite
    {
        #region Method
        /// <summary>
        /// 資料新增
        /// </summary>
        /// <param name="data"></param>
        public bool AddPreviewSnapshot(CQPreviewSnapshotData data)
        {
            // Stays true unless the insert throws; the caller learns of a failure only through
            // this return value, never through an exception.
            bool bResult = true;

            try
            {
                this.Internal_Open(true);

                using (SQLiteCommand cmd = new SQLiteCommand(m_DB))
                {
                    // Sizes and time are written into the statement text, while image paths and
                    // raw data are bound as parameters. The Name column is always filled with an
                    // empty string, and a 1920 by 1080 source size becomes '1920', '1080' in the
                    // Width_Src and Height_Src slots.
                    cmd.CommandText = string.Format("insert into PreviewSnapshotList (Time, Name, Image_Src, Width_Src, Height_Src, Image_L, Width_L, Height_L, Image_M, Width_M, Height_M, Image_S, Width_S, Height_S, Raw, Raw_Format) values({0}, '{1}', @ImageSrc, '{2}', '{3}', @ImageL, '{4}', '{5}', @ImageM, '{6}', '{7}', @ImageS, '{8}', '{9}', @Raw, @Raw_Format)",
                                                    BuildFleid(data.Time, true),
                                                    "",
                                                    data.ImageSrc_Size.Width,
                                                    data.ImageSrc_Size.Height,
                                                    data.ImageL_Size.Width,
                                                    data.ImageL_Size.Height,
                                                    data.ImageM_Size.Width,
                                                    data.ImageM_Size.Height,
                                                    data.ImageS_Size.Width,
                                                    data.ImageS_Size.Height);
                    // Null strings are swapped for empty ones so every column gets text, in line
                    // with the empty defaults that Raw and Raw_Format have in the table.
                    cmd.Parameters.AddWithValue("@ImageSrc", data.ImageSrc ?? "");
                    cmd.Parameters.AddWithValue("@ImageL", data.ImageL ?? "");
                    cmd.Parameters.AddWithValue("@ImageM", data.ImageM ?? "");
                    cmd.Parameters.AddWithValue("@ImageS", data.ImageS ?? "");
                    cmd.Parameters.AddWithValue("@Raw", data.Raw ?? "");
                    cmd.Parameters.AddWithValue("@Raw_Format", data.Raw_Format ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                ErrorLog.WriteErrorLog(ex, "CQPlayFileManager-AddPreviewSnapshot");
            }
            finally
            {
                // Runs after success and failure alike, so the connection opened above is released
                // even when the insert throws.
                this.Internal_Close(true);
            }

            return bResult;
        }
        #endregion

        #region Override
        public override bool Open(string filename)
        {
            base.Open(filename);

            using (SQLiteCommand cmd = new SQLiteCommand(m_DB))
            {
                // The columns line up with the insert in AddPreviewSnapshot, so changing one means
                // changing the other.
                cmd.CommandText = "CREATE TABLE [PreviewSnapshotList] ([Time] datetime, [Name] text, [Image_Src] text, [Width_Src] int DEFAULT 0, [Height_Src] int DEFAULT 0, [Image_L] text, [Width_L] int DEFAULT 0, [Height_L] int DEFAULT 0, [Image_M] text, [Width_M] int DEFAULT 0, [Height_M] int DEFAULT 0, [Image_S] text, [Width_S] int DEFAULT 0, [Height_S] int DEFAULT 0, [Raw] text DEFAULT '', [Raw_Format] text DEFAULT '')";
                cmd.ExecuteNonQuery();
            }

            return true;
        }
        #endregion
    }
}
