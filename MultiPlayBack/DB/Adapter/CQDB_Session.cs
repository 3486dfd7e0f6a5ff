/*
 * Adapts two database backends to one IQDB contract so callers can run SQL locally or against a
 * given host without knowing which backend they hold. Each adapter owns one data-access object,
 * built in its constructor, and every method forwards its arguments to the matching call on it and
 * returns that result unchanged. The two adapters differ only in how the overloads without a port
 * reach the library: the MySQL one calls the library's own two-argument overloads, while the
 * SQLite one fills the port with an empty string.
 */
using System.Data;

namespace DB.Adapter
{
    public class CQDB_MySQL : IQDB
    {
        /// <summary>
        /// The single data-access instance that every method below delegates to; it is created once
        /// per adapter.
        /// </summary>
        private DataAccessLibrary.MySQL_DataAccess m_DB;
        public string IP { get; set; }
        public string Port { get; set; }
        public CQDB_MySQL()
        {
            IP = "127.0.0.1";
            Port = " 3306";
            m_DB = new DataAccessLibrary.MySQL_DataAccess();
        }
        public DataSet GetInfoData(string sql)
        {
            return m_DB.GetInfoData(sql);
        }
        public DataSet GetRemoteInfoData(string sql,string ip, string port)
        {
            return m_DB.GetRemoteInfoData(sql, ip, port);
        }
        /// <summary>
        /// Forwarded to the library's own two-argument overload, so whatever port it falls back to
        /// is its choice, not this class's.
        /// </summary>
        public DataSet GetRemoteInfoData(string sql,string ip)
        {
            return m_DB.GetRemoteInfoData(sql, ip);
        }
        public int AddRemoteInfoData(string sql, string ip)
        {
            return m_DB.AddRemoteInfoData(sql, ip);
        }
        public int AddRemoteInfoData(string sql, string ip, string port)
        {
            return m_DB.AddRemoteInfoData(sql, ip, port);
        }
        public bool UpdateRemoteInfoData(string sql, string ip, string port)
        {
            return m_DB.UpdateRemoteInfoData(sql, ip, port);
        }
        public bool UpdateInfoData(string sql)
        {
            return m_DB.UpdateInfoData(sql);
        }
    }

    public class CQDB_SQLite : IQDB
    {
        private DataAccessLibrary.SQLite_DataAccess m_DB;
        /// <summary>
        /// The file path goes only to the data-access constructor; the adapter keeps no other
        /// state.
        /// </summary>
        public CQDB_SQLite(string file)
        {
            m_DB = new DataAccessLibrary.SQLite_DataAccess(file);
        }

        public DataSet GetInfoData(string sql)
        {
            return m_DB.GetInfoData(sql);
        }
        public DataSet GetRemoteInfoData(string sql,string ip, string port)
        {
            return m_DB.GetRemoteInfoData(sql, ip, port);
        }
        /// <summary>
        /// The SQLite library is only called with three arguments, so an empty port is passed to
        /// satisfy the IQDB overload.
        /// </summary>
        public DataSet GetRemoteInfoData(string sql,string ip)
        {
            return m_DB.GetRemoteInfoData(sql, ip, "");
        }
        public int AddRemoteInfoData(string sql, string ip)
        {
            return m_DB.AddRemoteInfoData(sql, ip, "");
        }
        public int AddRemoteInfoData(string sql, string ip, string port)
        {
            return m_DB.AddRemoteInfoData(sql, ip, port);
        }
        public bool UpdateRemoteInfoData(string sql, string ip, string port)
        {
            return m_DB.UpdateRemoteInfoData(sql, ip, port);
        }
        public bool UpdateInfoData(string sql)
        {
            return m_DB.UpdateInfoData(sql);
        }
    }

    /// <summary>
    /// Add methods return an int and Update methods a bool, each taken as is from the backend
    /// library.
    /// </summary>
    public interface IQDB
    {
        DataSet GetInfoData(string sql);
        DataSet GetRemoteInfoData(string sql, string ip);
        DataSet GetRemoteInfoData(string sql, string ip, string port);

        int AddRemoteInfoData(string sql, string ip);
        int AddRemoteInfoData(string sql, string ip, string port);
        bool UpdateRemoteInfoData(string sql, string ip, string port);
        bool UpdateInfoData(string sql);
    }
}
