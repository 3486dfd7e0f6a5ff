using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using MySqlConnector;

namespace DataAccessLibrary
{
    /// <summary>
    /// MySQL/MariaDB access of the suite. The connection settings come from the connection string
    /// "avm600system" of the running program's .config; the remote members use the same settings
    /// with another server and port. Each call opens its own (pooled) connection.
    /// </summary>
    public class MySQL_DataAccess
    {
        private const string ConnectionName = "avm600system";
        private const string DefaultPort = "3306";

        private string strConnection_ = "";

        public MySQL_DataAccess()
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[ConnectionName];
            if (setting == null || string.IsNullOrEmpty(setting.ConnectionString))
                throw new ConfigurationErrorsException("Connection string '" + ConnectionName + "' is missing from the program's .config.");
            strConnection_ = setting.ConnectionString;
        }

        #region Query
        /// <summary>
        /// Runs the query on the configured server. Tables[0] is always there (with its columns
        /// when no row matches); errors are thrown to the caller.
        /// </summary>
        public DataSet GetInfoData(string sql)
        {
            return Fill(strConnection_, sql, null);
        }

        /// <summary>
        /// As GetInfoData, the values given as parameters @p0, @p1, ... of the statement.
        /// A statement without a result (UPDATE, INSERT) gives an empty table.
        /// </summary>
        public DataSet GetInfoData(string sql, params object[] values)
        {
            return Fill(strConnection_, sql, values);
        }

        public DataSet GetRemoteInfoData(string sql, string ip, string port)
        {
            return Fill(RemoteConnection(ip, port), sql, null);
        }

        public DataSet GetRemoteInfoData(string sql, string ip)
        {
            return Fill(RemoteConnection(ip, DefaultPort), sql, null);
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs the statement on the configured server: true when done, false (logged) on error.
        /// </summary>
        public bool UpdateInfoData(string sql)
        {
            return Execute(strConnection_, sql) >= 0;
        }

        public bool UpdateRemoteInfoData(string sql, string ip, string port)
        {
            return Execute(RemoteConnection(ip, port), sql) >= 0;
        }

        /// <summary>
        /// Rows affected, or -1 on error (logged).
        /// </summary>
        public int AddRemoteInfoData(string sql, string ip)
        {
            return Execute(RemoteConnection(ip, DefaultPort), sql);
        }

        public int AddRemoteInfoData(string sql, string ip, string port)
        {
            return Execute(RemoteConnection(ip, port), sql);
        }
        #endregion

        private string RemoteConnection(string ip, string port)
        {
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder(strConnection_);
            csb.Server = ip.Trim();
            csb.Port = string.IsNullOrEmpty(port) || port.Trim() == "" ? 3306u : uint.Parse(port.Trim());
            return csb.ConnectionString;
        }

        private DataSet Fill(string strConn, string sql, object[] values)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(strConn))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                if (values != null)
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(ds);
                }
            }
            if (ds.Tables.Count == 0)
                ds.Tables.Add(new DataTable());
            return ds;
        }

        private int Execute(string strConn, string sql)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(strConn))
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("MySQL_DataAccess: " + ex.Message + " (" + sql + ")");
                return -1;
            }
        }
    }
}
