using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;

namespace DataAccessLibrary
{
    /// <summary>
    /// SQLite access of the suite, bound to the one database file given at construction. The
    /// remote members take the same ip and port as MySQL_DataAccess but ignore them: every call
    /// goes to that file. Each call opens its own connection.
    /// </summary>
    public class SQLite_DataAccess
    {
        private string strConnection_ = "";

        public SQLite_DataAccess(string file)
        {
            strConnection_ = "Data Source=" + file;
        }

        #region Query
        /// <summary>
        /// Runs the query on the file. Tables[0] is always there (with its columns when no row
        /// matches); errors are thrown to the caller.
        /// </summary>
        public DataSet GetInfoData(string sql)
        {
            return Fill(sql);
        }

        public DataSet GetRemoteInfoData(string sql, string ip, string port)
        {
            return Fill(sql);
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs the statement on the file: true when done, false (logged) on error.
        /// </summary>
        public bool UpdateInfoData(string sql)
        {
            return Execute(sql) >= 0;
        }

        public bool UpdateRemoteInfoData(string sql, string ip, string port)
        {
            return Execute(sql) >= 0;
        }

        /// <summary>
        /// Rows affected, or -1 on error (logged).
        /// </summary>
        public int AddRemoteInfoData(string sql, string ip, string port)
        {
            return Execute(sql);
        }
        #endregion

        private DataSet Fill(string sql)
        {
            DataSet ds = new DataSet();
            using (SQLiteConnection conn = new SQLiteConnection(strConnection_))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                adapter.Fill(ds);
            }
            if (ds.Tables.Count == 0)
                ds.Tables.Add(new DataTable());
            return ds;
        }

        private int Execute(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(strConnection_))
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SQLite_DataAccess: " + ex.Message + " (" + sql + ")");
                return -1;
            }
        }
    }
}
